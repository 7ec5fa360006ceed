// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop, not served): the IDragSource/IDropTarget handler interfaces,
// their IDragInfo/IDropInfo arguments, and the DragDrop attached properties that run a drag from a source element through
// the WPF DragDrop.DoDragDrop and hand DragOver/Drop on a target element to its handler.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }
        DragDropEffects Effects { get; set; }
        Point DragStartPosition { get; }
        UIElement VisualSource { get; }
        object SourceItem { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        DragDropEffects Effects { get; set; }
        UIElement VisualTarget { get; }
        Point DropPosition { get; }
    }

    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);
        bool CanStartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);
        void DragCancelled();
        bool TryCatchOccurredException(Exception exception);
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement source, Point start, object sourceItem)
        {
            VisualSource = source;
            DragStartPosition = start;
            SourceItem = sourceItem;
            Data = sourceItem;
        }
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public Point DragStartPosition { get; private set; }
        public UIElement VisualSource { get; private set; }
        public object SourceItem { get; private set; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(UIElement target, DragEventArgs e, IDragInfo dragInfo)
        {
            VisualTarget = target;
            DragInfo = dragInfo;
            DropPosition = e.GetPosition(target);
            Data = dragInfo != null ? dragInfo.Data : (e.Data.GetFormats().Length > 0 ? e.Data.GetData(e.Data.GetFormats()[0]) : null);
        }
        public object Data { get; private set; }
        public IDragInfo DragInfo { get; private set; }
        public DragDropEffects Effects { get; set; }
        public UIElement VisualTarget { get; private set; }
        public Point DropPosition { get; private set; }
    }

    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static IDragInfo m_DragInfo;
        private static bool m_DragInProgress;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDragSource GetDragHandler(UIElement target) { return (IDragSource)target.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(UIElement target, IDragSource value) { target.SetValue(DragHandlerProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) return;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) return;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement source = (UIElement)sender;
            // A press on a scroll bar never starts a drag.
            if (e.OriginalSource is DependencyObject hit && hit.GetVisualAncestor<System.Windows.Controls.Primitives.ScrollBar>() != null)
            {
                m_DragInfo = null;
                return;
            }
            object item = (e.OriginalSource as FrameworkElement)?.DataContext;
            m_DragInfo = new DragInfo(source, e.GetPosition(source), item);
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_DragInfo = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            IDragInfo dragInfo = m_DragInfo;
            if (dragInfo == null || m_DragInProgress || e.LeftButton != MouseButtonState.Pressed)
                return;
            UIElement source = (UIElement)sender;
            Point position = e.GetPosition(source);
            if (Math.Abs(position.X - dragInfo.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - dragInfo.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            IDragSource handler = GetDragHandler(source);
            if (handler == null || !handler.CanStartDrag(dragInfo))
            {
                m_DragInfo = null;
                return;
            }
            handler.StartDrag(dragInfo);
            if (dragInfo.Effects == DragDropEffects.None || dragInfo.Data == null)
            {
                m_DragInfo = null;
                return;
            }
            DataObject data = new DataObject(DataFormat, dragInfo.Data);
            m_DragInProgress = true;
            try
            {
                DragDropEffects result = System.Windows.DragDrop.DoDragDrop(source, data, dragInfo.Effects);
                if (result == DragDropEffects.None)
                    handler.DragCancelled();
                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex)
            {
                if (!handler.TryCatchOccurredException(ex))
                    throw;
            }
            finally
            {
                m_DragInProgress = false;
                m_DragInfo = null;
            }
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTarget handler = GetDropHandler(target);
            if (handler == null) return;
            DropInfo dropInfo = new DropInfo(target, e, m_DragInfo);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTarget handler = GetDropHandler(target);
            if (handler == null) return;
            DropInfo dropInfo = new DropInfo(target, e, m_DragInfo);
            handler.Drop(dropInfo);
            if (m_DragInfo != null && m_DragInfo.VisualSource != null)
                GetDragHandler(m_DragInfo.VisualSource)?.Dropped(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        // Walks up the visual tree from d and returns the first ancestor (or d itself) of type T.
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : class
        {
            while (d != null)
            {
                if (d is T found)
                    return found;
                d = (d is Visual || d is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return null;
        }
    }
}
