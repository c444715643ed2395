/*
 * Backs the admin password dialog. Confirm compares the typed text with the value read from
 * SQLiteHelper and closes the dialog with OK on a match; otherwise it clears the input and shows
 * an error. Cancel closes the dialog with Cancel.
 */
using QuaveTro.Infrastructure.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace QuaveTro.DeepFreeze.ViewModels
{
    public class PasswordDialogViewModel : BindableBase, IDialogAware
    {
        public string Title => "管理员验证";

        public event Action<IDialogResult> RequestClose;

        private string _inputPassword;
        public string InputPassword
        {
            get => _inputPassword;
            set
            {
                SetProperty(ref _inputPassword, value);
                // Any edit hides the error, so the message goes away as soon as the user types
                // again.
                HasError = false;
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        private bool _hasError;
        public bool HasError
        {
            get => _hasError;
            set => SetProperty(ref _hasError, value);
        }

        public DelegateCommand ConfirmCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public PasswordDialogViewModel()
        {
            ConfirmCommand = new DelegateCommand(OnConfirm);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        private void OnConfirm()
        {
            var adminPassword = SQLiteHelper.GetFirstColumnData();
            // Plain case-sensitive string equality, so a null input never matches a non-null
            // stored value.
            if (InputPassword == adminPassword)
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
            }
            else
            {
                // Order matters: clearing InputPassword resets HasError through its setter, so
                // HasError must be set to true after it or the error would never show.
                InputPassword = string.Empty;
                ErrorMessage = "密码错误，请重新输入。";
                HasError = true;
            }
        }

        private void OnCancel()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        public bool CanCloseDialog() => true;
        public void OnDialogClosed() { }
        public void OnDialogOpened(IDialogParameters parameters) { }
    }
}
