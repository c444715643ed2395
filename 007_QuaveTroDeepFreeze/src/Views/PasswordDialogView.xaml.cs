/*
 * Focuses the password box when the control loads and shows the on-screen keyboard while the box
 * has focus, hiding it again when focus leaves. Dragging the header moves the hosting window.
 */
using QuaveTro.Infrastructure.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveTro.DeepFreeze.Views
{
    public partial class PasswordDialogView : UserControl
    {
        public PasswordDialogView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PwdBox.Focus();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                Window window = Window.GetWindow(this);
                // GetWindow returns null when the control is not inside a window. DragMove needs
                // the left button held, which is why the button state is checked first.
                window?.DragMove();
            }
        }

        private void PwdBox_GotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboardHelper.Show();
        }

        private void PwdBox_LostFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboardHelper.Hide();
        }
    }
}
