/*
 * Lets a WPF PasswordBox take part in two-way binding through an attached string property, because
 * its Password is not bindable itself. A change to the attached value is written into the box;
 * typing in the box writes the text back into the attached value. The static _isUpdating flag
 * marks the second direction, so the change callback does not write the same text back into the
 * box. The change handler also detaches and reattaches the PasswordChanged subscription, so each
 * box ends up with exactly one handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace PDF_Split_and_Merge.Models
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// Shared by every PasswordBox that uses the helper, and true only while the
        /// PasswordChanged handler is pushing typed text into the attached property.
        /// </summary>
        private static bool _isUpdating;

        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached(
            "BoundPassword",                  // property name
            typeof(string),                   // property type
            typeof(PasswordBoxHelper),        // owner type
            new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject obj)
        {
            return (string)obj.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject obj, string value)
        {
            obj.SetValue(BoundPasswordProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not PasswordBox passwordBox) return;

            // Unsubscribe to avoid recursion
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;

            if (!_isUpdating)
            {
                // Skipped when the change came from typing, because resetting Password would
                // disturb what the user is typing. A null new value becomes an empty password.
                passwordBox.Password = e.NewValue?.ToString() ?? string.Empty;
            }

            // Hooking the event here means a box gets its handler only after the attached value
            // changes once, for example from a binding.
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private static void PasswordBox_PasswordChanged(object? sender, RoutedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox) return;

            _isUpdating = true;
            SetBoundPassword(passwordBox, passwordBox.Password);
            _isUpdating = false;
        }
    }
}
