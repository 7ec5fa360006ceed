/*
 * Holds two small value types that pair selection flags, or an index with an item, and extension
 * methods that search a WPF visual tree. The child searches go depth first: each child is tested,
 * then its whole subtree, before the next sibling, so the first match in that order is returned
 * rather than the shallowest one. A Popup is replaced by its Child before searching, so popup
 * content is reached through that property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>
    /// A pair of flags that are set only by the constructor.
    /// </summary>
    internal struct SelectionBoxIntersectionInfo
    {
        public SelectionBoxIntersectionInfo(bool isIntersecting, bool isCandidate)
        {
            this.IsIntersecting = isIntersecting;
            this.IsCandidate = isCandidate;
        }

        public bool IsIntersecting { get; }
        public bool IsCandidate { get; }
    }

    /// <summary>
    /// Pairs an item with its index; being readonly, a value cannot be changed after construction.
    /// </summary>
    internal readonly struct SelectionInfo
    {
        public SelectionInfo(int index, object item)
        {
            this.Index = index;
            this.Item = item;
        }

        public int Index { get; }
        public object Item { get; }
    }

    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// A null parent, or a Popup whose Child is null, returns false with child left null.
        /// </summary>
        public static bool TryFindVisualChild<TChild>(this DependencyObject parent, out TChild child) where TChild : DependencyObject
        {
            child = null;
            if (parent is Popup popup)
            {
                parent = popup.Child;
            }

            if (parent == null)
            {
                return false;
            }

            for (var childIndex = 0; childIndex < VisualTreeHelper.GetChildrenCount(parent); childIndex++)
            {
                var childElement = VisualTreeHelper.GetChild(parent, childIndex);

                if (childElement is TChild childType)
                {
                    child = childType;
                    return true;
                }

                // Recursing here before moving on to the next sibling makes the search depth
                // first; a failed recursive call leaves child null again.
                if (TryFindVisualChild(childElement, out child))
                {
                    return true;
                }
            }
            
            return false;
        }

        public static bool TryFindVisualChildElementByName<TChild>(this DependencyObject parent,
            string childElementName, out TChild resultElement) where TChild : FrameworkElement
        {
            resultElement = null;
            if (parent is Popup popup)
            {
                parent = popup.Child;
                if (parent == null)
                {
                    return false;
                }
            }

            for (var childIndex = 0; childIndex < VisualTreeHelper.GetChildrenCount(parent); childIndex++)
            {
                var childElement = VisualTreeHelper.GetChild(parent, childIndex);

                // Names are compared case-insensitively, and only FrameworkElement children have a
                // Name to test.
                if (childElement is FrameworkElement targetElement && targetElement.Name.Equals(childElementName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The match is made by name alone, so when the named element is not a TChild,
                    // this returns true with resultElement null.
                    resultElement = targetElement as TChild;
                    return true;
                }

                if (TryFindVisualChildElementByName(childElement, childElementName, out resultElement))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up one VisualTreeHelper.GetParent step per call; the starting element itself is
        /// never tested, and reaching the root returns false.
        /// </summary>
        public static bool TryFindVisualParent<TParent>(this DependencyObject child, out TParent parent) where TParent : DependencyObject
        {
            parent = null;
            var parentElement = VisualTreeHelper.GetParent(child);

            if (parentElement is TParent parentType)
            {
                parent = parentType;
                return true;
            }

            if (parentElement == null)
            {
                return false;
            }

            return TryFindVisualParent(parentElement, out parent);
        }

        /// <summary>
        /// Lazily yields every TChild descendant in depth-first order, so the tree is walked only
        /// as far as the caller enumerates. A Popup is swapped for its Child before both the type
        /// test and the descent, so the Popup itself is never yielded.
        /// </summary>
        public static IEnumerable<TChildren> EnumerateVisualChildElements<TChildren>(this DependencyObject parent) where TChildren : DependencyObject
        {
            for (var childIndex = 0; childIndex < VisualTreeHelper.GetChildrenCount(parent); childIndex++)
            {
                var childElement = VisualTreeHelper.GetChild(parent, childIndex);

                if (childElement is Popup popup)
                {
                    childElement = popup.Child;
                }

                if (childElement is TChildren targetChildren)
                {
                    yield return targetChildren;
                }

                foreach (var innerChildren in EnumerateVisualChildElements<TChildren>(childElement))
                {
                    yield return innerChildren;
                }
            }
        }
    }
}
