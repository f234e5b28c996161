using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// View model for error report windows.
    /// </summary>
    internal class ErrorReportWindowViewModel : BaseViewModel, ICanCloseViews
    {
        #region Private Fields

        /// <summary>
        /// Backing field for ShowCopyToClipboardSuccess. It is set to true after a copy and reset
        /// to false about 3.5 seconds later.
        /// </summary>
        private bool _showCopyToClipboardSuccess;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReportWindowViewModel"/> class.
        /// </summary>
        /// <param name="exception">The exception to display.</param>
        /// <param name="dialogService">The dialog service.</param>
        public ErrorReportWindowViewModel(Exception exception, IDialogService dialogService)
        {
            // SendEmail reports its failures through this service, so a null service throws here
            // rather than at the first failed e-mail.
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Set the window title
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Title");

            // Get the version number of the currently executed assembly
            string versionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // A null exception is accepted. The window still opens with an "Unknown Exception"
            // text, but Exception stays null, which disables the copy and e-mail commands.
            if (exception != null)
            {
                Exception = exception;
                // The report holds the product line with the executing assembly's version, the
                // exception's full type name, its detailed text, a separator line, and then the
                // stack trace.
                Message = "Northwind SDI Configuration Software v" + versionNumber + "\n\n\n" + Exception.GetType().FullName + "\n\n" + Exception.ToDetailledString() + "\n\n====================================\n\n" + Exception.StackTrace;
            }
            else
            {
                Message = "Northwind SDI Configuration Software v" + versionNumber + "\n\n\nUnknown Exception";
            }

            CopyMessageToClipboardCommand = new RelayCommand(CopyMessageToClipboard, CanCopyMessageToClipboard);
            SendEmailCommand = new RelayCommand(SendEmail, CanSendEmail);
            CloseWindowCommand = new RelayCommand(CloseWindow);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The exception to report.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Message to share.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Flag indicating whether to show that the error message content has been successfully copied to the clipboard.
        /// </summary>
        public bool ShowCopyToClipboardSuccess
        {
            get { return _showCopyToClipboardSuccess; }
            private set
            {
                if (_showCopyToClipboardSuccess == value)
                {
                    return;
                }

                _showCopyToClipboardSuccess = value;

                OnPropertyChanged(nameof(ShowCopyToClipboardSuccess));
            }
        }

        /// <summary>
        /// Command to copy the message content to the clipboard of the system.
        /// </summary>
        public ICommand CopyMessageToClipboardCommand { get; }

        /// <summary>
        /// Command to create an e-mail to share the error message content.
        /// </summary>
        public ICommand SendEmailCommand { get; }

        /// <summary>
        /// Command to close the window.
        /// </summary>
        public ICommand CloseWindowCommand { get; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// The dialog service.
        /// </summary>
        private IDialogService DialogService { get; }

        #endregion Private Properties

        #region Public Event Handler

        /// <inheritdoc />
        public event EventHandler CloseRequested;

        #endregion Public Event Handler

        #region Commands

        /// <summary>
        /// Copies the error message content to the clipboard.
        /// </summary>
        /// <param name="parameter"></param>
        private void CopyMessageToClipboard(object parameter)
        {
            // Copy the message to the clipboard
            Clipboard.SetText(Message, TextDataFormat.Text);

            // Notify that this has been successfull.
            ShowCopyToClipboardSuccess = true;

            // The variable is declared before subscribing so that the callback can dispose its own
            // subscription. Otherwise Interval would keep firing every 3.5 seconds. Each copy
            // starts its own timer, and the earliest tick hides the notice. The null check covers
            // a tick that arrives before the assignment has completed.
            IDisposable subscription = null;
            subscription = Observable.Interval(TimeSpan.FromSeconds(3.5)).Subscribe(x =>
            {
                subscription?.Dispose();
                ShowCopyToClipboardSuccess = false;
            });
        }

        /// <summary>
        /// Checks if the error message content can be copied to the clipboard.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanCopyMessageToClipboard(object parameter)
        {
            // Copying is offered only when a real exception was supplied. The "Unknown Exception"
            // text cannot be copied.
            return Exception != null;
        }

        /// <summary>
        /// Opens the user's e-mail application to share the error message content.
        /// </summary>
        /// <param name="parameter"></param>
        private void SendEmail(object parameter)
        {
            try
            {
                // Get the version number of the currently executed assembly
                string versionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Create the e-mail text
                string to = "errorreports@vendor.example";
                // The localized subject with the version and the report as body are escaped with
                // Uri.EscapeDataString so that spaces and reserved characters survive inside the
                // mailto URI.
                string subject = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.E-Mail.Subject") + " v" + versionNumber;

                // Start the default e-mail application
                System.Diagnostics.Process.Start("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(Message));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // ERROR_NO_ASSOCIATION (1155) is shown as the missing default e-mail program
                // message. Any other Win32 error gets the generic creation error with its details.
                if (e.NativeErrorCode == 1155)
                {
                    DialogService.ShowError(Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.Default e-mail programm not found error.Detailled text"), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.Default e-mail programm not found error.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.Default e-mail programm not found error.Text"));
                }
                else
                {
                    DialogService.ShowError(Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Detailled text", "exceptionMessage", e.ToDetailledString()), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Text"));
                }
            }
            catch (Exception e)
            {
                // Any other failure, from the Tx lookup or from Process.Start, is shown as a
                // dialog instead of escaping the command.
                DialogService.ShowError(Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Detailled text", "exceptionMessage", e.ToDetailledString()), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorReportWindowViewModel.Error Messages.E-Mail creation error.Text"));
            }
        }

        /// <summary>
        /// Checks if the user can share the error message content.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanSendEmail(object parameter)
        {
            return Exception != null;
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        /// <param name="parameter"></param>
        private void CloseWindow(object parameter)
        {
            OnCloseRequested();
        }

        /// <summary>
        /// Called when the close dialog is requested.
        /// </summary>
        protected void OnCloseRequested()
        {
            // Closing does nothing when no view has subscribed.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion Commands
    }
}
