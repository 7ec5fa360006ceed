// Stand-in for Odyssey.Controls' BreadcrumbBar (the path bar of the file panes), which no registry serves.
// Written from its callers: a bar that shows a path as clickable items, selects one, turns an item back into its path,
// and raises SelectedBreadcrumbChanged, PathChanged, PopulateItems, BreadcrumbItemDropDownOpened and PathConversion.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Odyssey.Controls
{
    public delegate void BreadcrumbItemEventHandler(object sender, BreadcrumbItemEventArgs e);
    public delegate void PathConversionEventHandler(object sender, PathConversionEventArgs e);

    public class BreadcrumbItemEventArgs : RoutedEventArgs
    {
        public BreadcrumbItemEventArgs(BreadcrumbItem item, RoutedEvent routedEvent) : base(routedEvent) { Item = item; }
        public BreadcrumbItem Item { get; private set; }
    }

    public class PathConversionEventArgs : RoutedEventArgs
    {
        public enum ConversionMode { DisplayToEdit, EditToDisplay }
        public PathConversionEventArgs(ConversionMode mode, string displayPath, string editPath, RoutedEvent routedEvent) : base(routedEvent)
        {
            Mode = mode; DisplayPath = displayPath; EditPath = editPath;
        }
        public ConversionMode Mode { get; private set; }
        public string DisplayPath { get; set; }
        public string EditPath { get; set; }
    }

    public class BreadcrumbItem : Button
    {
        public BreadcrumbBar BreadcrumbBar { get; internal set; }
        public BreadcrumbItem ParentBreadcrumbItem { get; internal set; }
        public string TraceValue { get; set; }
    }

    public class BreadcrumbBar : Control
    {
        public static readonly RoutedEvent SelectedBreadcrumbChangedEvent = EventManager.RegisterRoutedEvent("SelectedBreadcrumbChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BreadcrumbBar));
        public static readonly RoutedEvent PathChangedEvent = EventManager.RegisterRoutedEvent("PathChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(BreadcrumbBar));
        public static readonly RoutedEvent PopulateItemsEvent = EventManager.RegisterRoutedEvent("PopulateItems", RoutingStrategy.Bubble, typeof(BreadcrumbItemEventHandler), typeof(BreadcrumbBar));
        public static readonly RoutedEvent BreadcrumbItemDropDownOpenedEvent = EventManager.RegisterRoutedEvent("BreadcrumbItemDropDownOpened", RoutingStrategy.Bubble, typeof(BreadcrumbItemEventHandler), typeof(BreadcrumbBar));
        public static readonly RoutedEvent PathConversionEvent = EventManager.RegisterRoutedEvent("PathConversion", RoutingStrategy.Bubble, typeof(PathConversionEventHandler), typeof(BreadcrumbBar));
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(BreadcrumbBar),
            new FrameworkPropertyMetadata("", (d, e) => ((BreadcrumbBar)d).OnPathChanged((string)e.OldValue, (string)e.NewValue)));

        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        public BreadcrumbBar()
        {
            AddVisualChild(panel);
        }

        public string SeparatorString { get; set; } = "\\";
        public BreadcrumbItem SelectedBreadcrumb { get; private set; }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public event RoutedEventHandler SelectedBreadcrumbChanged { add { AddHandler(SelectedBreadcrumbChangedEvent, value); } remove { RemoveHandler(SelectedBreadcrumbChangedEvent, value); } }
        public event RoutedPropertyChangedEventHandler<string> PathChanged { add { AddHandler(PathChangedEvent, value); } remove { RemoveHandler(PathChangedEvent, value); } }
        public event BreadcrumbItemEventHandler PopulateItems { add { AddHandler(PopulateItemsEvent, value); } remove { RemoveHandler(PopulateItemsEvent, value); } }
        public event BreadcrumbItemEventHandler BreadcrumbItemDropDownOpened { add { AddHandler(BreadcrumbItemDropDownOpenedEvent, value); } remove { RemoveHandler(BreadcrumbItemDropDownOpenedEvent, value); } }
        public event PathConversionEventHandler PathConversion { add { AddHandler(PathConversionEvent, value); } remove { RemoveHandler(PathConversionEvent, value); } }

        public string PathFromBreadcrumbItem(BreadcrumbItem item)
        {
            List<string> parts = new List<string>();
            for (BreadcrumbItem i = item; i != null; i = i.ParentBreadcrumbItem)
                parts.Insert(0, i.TraceValue);
            return string.Join(SeparatorString, parts);
        }

        private void OnPathChanged(string oldPath, string newPath)
        {
            items.Clear();
            panel.Children.Clear();
            BreadcrumbItem parent = null;
            foreach (string part in (newPath ?? "").Split(new[] { SeparatorString }, StringSplitOptions.RemoveEmptyEntries))
            {
                BreadcrumbItem item = new BreadcrumbItem { BreadcrumbBar = this, ParentBreadcrumbItem = parent, TraceValue = part, Content = part };
                item.Click += (s, e) => Select((BreadcrumbItem)s);
                items.Add(item);
                panel.Children.Add(item);
                RaiseEvent(new BreadcrumbItemEventArgs(item, PopulateItemsEvent));
                parent = item;
            }
            SelectedBreadcrumb = parent;
            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(oldPath, newPath, PathChangedEvent));
        }

        private void Select(BreadcrumbItem item)
        {
            SelectedBreadcrumb = item;
            RaiseEvent(new RoutedEventArgs(SelectedBreadcrumbChangedEvent, this));
        }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override System.Windows.Media.Visual GetVisualChild(int index) { return panel; }
        protected override Size MeasureOverride(Size constraint) { panel.Measure(constraint); return panel.DesiredSize; }
        protected override Size ArrangeOverride(Size arrangeBounds) { panel.Arrange(new Rect(arrangeBounds)); return arrangeBounds; }
    }
}
