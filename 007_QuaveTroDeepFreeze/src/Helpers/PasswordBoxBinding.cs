using System.Windows;
using System.Windows.Controls;

namespace QuaveTro.DeepFreeze.Helpers
{
    /// <summary>
    /// PasswordBox.Password is no dependency property: this attached Password carries it both ways, so the
    /// box fills InputPassword and is emptied when the view model clears it after a wrong entry.
    /// </summary>
    public static class PasswordBoxBinding
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxBinding), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
                {
                    if (d is PasswordBox box && box.Password != (e.NewValue as string ?? "")) box.Password = e.NewValue as string ?? "";
                }));

        // Typing reaches the property of every box that has it set (bound).
        static PasswordBoxBinding() => EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent,
            new RoutedEventHandler((s, e) =>
            {
                var box = (PasswordBox)s;
                if (box.ReadLocalValue(PasswordProperty) != DependencyProperty.UnsetValue && GetPassword(box) != box.Password) SetPassword(box, box.Password);
            }));

        public static string GetPassword(DependencyObject d) => (string)d.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject d, string value) => d.SetValue(PasswordProperty, value);
    }
}
