using System.Windows.Controls;
using System;
using System.Linq;
using System.Windows;

namespace ObriTo.Common
{
    internal static class ExtensionMethodsHelper
    {
        public static bool ContainsWithIgnoreCase(this string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            // A null source makes the lifted comparison false, so null never contains anything. An
            // empty toCheck matches any non-null source at index 0, and a null toCheck throws from
            // IndexOf.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
    #region /* Custom PasswordBoxAttached - Won't display even if the mode is TwoWay */
    public class BoundPasswordBox
    {
        /// <summary>
        /// This flag is shared by every bound box. It is true only while PasswordChanged copies a
        /// box's own text into the property, so the change callback does not write that same text
        /// back into the box.
        /// </summary>
        private static bool _updating = false;
        /// <summary>
        /// BoundPassword Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached(
                "BoundPassword",
                typeof(string),
                typeof(BoundPasswordBox),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    OnBoundPasswordChanged));

        /// <summary>
        /// Gets the BoundPassword property.  This dependency property 
        /// indicates the password.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> to get the property from</param>
        /// <returns>The value of the BoundPassword property</returns>
        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        /// <summary>
        /// Sets the BoundPassword property.  This dependency property 
        /// indicates the password.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> to set the property on</param>
        /// <param name="value">value of the property</param>
        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        /// <summary>
        /// Handles changes to the BoundPassword property.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> that fired the event</param>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> this contains the old and new values</param>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox psbox = d as PasswordBox;
            // The handler is removed before the Password assignments below, so they do not raise
            // PasswordChanged back into the property. Re-adding it at the end, after the removal,
            // keeps one subscription per box however often the value changes.
            if (psbox != null)
                psbox.PasswordChanged -= PasswordChanged;

            if (e.NewValue != null)
            {
                if (!_updating)
                    psbox.Password = e.NewValue.ToString();
            }
            else
            {
                // A null bound value clears the box instead of leaving its old text.
                psbox.Password = string.Empty;
            }

            psbox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// Handles the password changed event.
        /// </summary>
        /// <param name="sender">The box containing the password</param>
        /// <param name="e">The event parameters</param>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox psbox = sender as PasswordBox;

            // This raises the flag around the write so OnBoundPasswordChanged skips setting
            // Password on the box that produced the change.
            _updating = true;
            SetBoundPassword(psbox, psbox.Password);
            _updating = false;
        }
    }
    #endregion /* Custom PasswordBoxAttached - Won't display even if the mode is TwoWay */
}
