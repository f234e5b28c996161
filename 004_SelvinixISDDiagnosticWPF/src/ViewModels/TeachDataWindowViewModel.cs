/*
 * Drives a window that lists teach-in records read through the communication service. A refresh
 * runs once when the view loads and again each time the command runs; it passes the position
 * returned by the previous read, inserts the new records newest first, renumbers the whole list
 * and stores the new position. While a read is running, IsBusy disables the command and prevents
 * the window from closing, and progress is shown through ProgressViewModel. The title is updated
 * on dictionary changes until the view closes, at which point the handler is removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    class TeachDataWindowViewModel : BaseViewModel, ICanBeFocussed, ICanCloseViews, IWantToBeNotifiedWhenMyViewHasBeenLoaded, IWantToBeNotifiedWhenMyViewIsBeingClosed, IWantToBeNotifiedWhenMyViewHasBeenClosed
    {
        /// <summary>
        /// Null before the first successful read, so the first call passes no position.
        /// </summary>
        private int? _lastTeachDataReadPosition;
        /// <summary>
        /// Kept so that ViewClosed can remove the same lambda instance; otherwise it could not be
        /// detached from Tx.DictionaryChanged.
        /// </summary>
        private readonly EventHandler _dictionaryChangedHandler;

        public TeachDataWindowViewModel(ICommunicationService communicationService, IDialogService dialogService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            base.Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Title");
            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) => base.Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Title");

            // The command can run only while connected and not busy.
            RefreshTeachDataCommand = new RelayCommand(RefreshTeachDataAsync, CanRefreshTeachData);
        }

        public ObservableCollection<TeachDataViewModel> TeachData { get; } = new ObservableCollection<TeachDataViewModel>();

        public ProgressViewModel ProgressViewModel { get; } = new ProgressViewModel();

        #region ICanCloseViews Implementation

        public event EventHandler Closed;

        protected void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CloseRequested;

        protected void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only requests closing; Closed is raised later from ViewClosed.
        /// </summary>
        public void Close()
        {
            OnCloseRequested();
        }

        #endregion

        #region ICanBeFocussed Implementation

        public event EventHandler FocusRequested;

        protected void OnFocusRequested()
        {
            FocusRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Focus()
        {
            OnFocusRequested();
        }

        #endregion

        #region IWantToBeNotifiedWhenMyViewHasBeenLoaded Implementation

        void IWantToBeNotifiedWhenMyViewHasBeenLoaded.ViewLoaded()
        {
            // Runs without awaiting and without checking CanRefreshTeachData, so a read starts on
            // load even while disconnected; any failure ends in the error dialog.
            RefreshTeachDataAsync(null);
        }

        #endregion

        #region IWantToBeNotifiedWhenMyViewIsBeingClosed Implementation

        bool IWantToBeNotifiedWhenMyViewIsBeingClosed.CanCloseView()
        {
            // Closing is refused while a read is running, and an info dialog explains why.
            if (IsBusy)
            {
                DialogService.ShowInfo(Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Error Messages.Close after update info.Text"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Error Messages.Close after update info.Title"));

                return false;
            }

            return true;
        }

        #endregion

        #region IWantToBeNotifiedWhenMyViewHasBeenClosed Implementation

        void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed()
        {
            // Detaching the handler keeps the static Tx event from holding on to this view model.
            Tx.DictionaryChanged -= _dictionaryChangedHandler;
            OnClosed();
        }

        #endregion

        private async void RefreshTeachDataAsync(object parameter)
        {
            // Set before the try, so the finally block always clears it.
            IsBusy = true;

            try
            {
                ProgressViewModel.Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Progress.Text");
                ProgressViewModel.Progress = 0;
                ProgressViewModel.IsVisible = true;

                var progress = new Progress<double>(value =>
                {
                    // Reported progress is a fraction scaled to percent; 0.25 becomes 25.
                    ProgressViewModel.Progress = value * 100;
                });

                var teachData = await CommunicationService.GetTeachDataAsync(_lastTeachDataReadPosition, progress);

                // Records are sorted oldest first and each is inserted at index 0, so timestamps
                // t1 < t2 < t3 end up as t3, t2, t1 above the records loaded earlier.
                foreach (var t in teachData.TeachData.Select(t => new TeachDataViewModel(t)).OrderBy(t => t.Timestamp).ToArray())
                {
                    TeachData.Insert(0, t);
                }

                // Every index is reassigned, because inserting at the front shifts all existing
                // items.
                for (var i = 0; i < TeachData.Count; i++)
                {
                    TeachData[i].Index = i;
                }

                // Updated only after a successful read; after a failure, the next refresh passes
                // the old position again.
                _lastTeachDataReadPosition = teachData.Position;
            }
            catch (Exception ex)
            {
                // This dialog is awaited before the finally block runs, so IsBusy stays true and
                // closing stays blocked while it is open.
                await DialogService.ShowErrorAsync(ex.ToDetailledString(),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Error Messages.Teach-in data reading error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.TeachDataWindowViewModel.Error Messages.Teach-in data reading error.Text"));
            }
            finally
            {
                // IsBusy is cleared before the delay, so closing and a new refresh are already
                // allowed while the progress bar stays visible for 1.5 s. A refresh started in
                // that time keeps the bar.
                IsBusy = false;
                await Task.Delay(TimeSpan.FromSeconds(1.5));
                if (!IsBusy)
                {
                    ProgressViewModel.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Also used as the command's CanExecute, so the command stays disabled while disconnected
        /// or busy.
        /// </summary>
        private bool CanRefreshTeachData(object parameter)
        {
            return CommunicationService.IsConnected
                   && !IsBusy;
        }

        protected IDialogService DialogService { get; }

        protected ICommunicationService CommunicationService { get; }

        #region Commands

        public ICommand RefreshTeachDataCommand { get; }

        #endregion
    }
}
