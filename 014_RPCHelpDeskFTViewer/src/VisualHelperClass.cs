// VisualHelperClass.GetParentOfType, as 012_apxgui2/src/Utilities.cs has it. That file cannot come into this program:
// it also declares ObbeZa.AESEncryptionTool with a fixed key, which clashes with this part's own AESEncryptionTool (the
// LAN key and IV from the INI).
using System;
using System.Windows;
using System.Windows.Media;

namespace ObbeZa
{
    public static class VisualHelperClass
    {
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            Type type = typeof(T);
            if (element == null) return null;

            var parent = VisualTreeHelper.GetParent(element);

            if (parent == null && ((FrameworkElement)element).Parent != null)
            {
                parent = ((FrameworkElement)element).Parent;
            }

            if (parent == null) return null;

            if (parent.GetType() == type || parent.GetType().IsSubclassOf(type))
                return parent as T;

            return parent.GetParentOfType<T>();
        }
    }
}
