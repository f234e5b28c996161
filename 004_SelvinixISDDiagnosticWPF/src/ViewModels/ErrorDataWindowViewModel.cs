/*
 * Shows the error records stored on the connected device, together with live SRF and SCR error
 * reports. When the view loads, SRFErrorCollectionService starts and the stored records are read;
 * the refresh command repeats that read, replaces ErrorData and updates the count in the title.
 * Live records arrive through the service's two events and go to the top of their lists. While a
 * read runs, IsBusy disables refresh and blocks closing. Closing stops the service, removes all
 * three constructor subscriptions and clears ErrorData and SRFErrors.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;

#pragma warning disable CS1591

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class ErrorDataWindowViewModel
        : BaseViewModel,
          ICanBeFocussed,
          ICanCloseViews,
          IWantToBeNotifiedWhenMyViewHasBeenLoaded,
          IWantToBeNotifiedWhenMyViewIsBeingClosed,
          IWantToBeNotifiedWhenMyViewHasBeenClosed

    {
        /// <summary>
        /// Kept so that ViewClosed can detach the same delegate from the static Tx event.
        /// </summary>
        private readonly EventHandler _dictionaryChangedHandler;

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

        public event EventHandler FocusRequested;

        protected void OnFocusRequested()
        {
            FocusRequested?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<ErrorDataViewModel> ErrorData { get; } = new ObservableCollection<ErrorDataViewModel>();
        public ObservableCollection<SRFErrorRecord> SRFErrors { get; } = new ObservableCollection<SRFErrorRecord>();
        public ObservableCollection<SRFErrorRecord> SCRErrors { get; } = new ObservableCollection<SRFErrorRecord>();
        public ProgressViewModel ProgressViewModel { get; } = new ProgressViewModel();

        public ErrorDataWindowViewModel(ICommunicationService communicationService, IDialogService dialogService, SRFErrorCollectionService srfErrorCollectionService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            SRFErrorCollectionService = srfErrorCollectionService ?? throw new ArgumentNullException(nameof(srfErrorCollectionService));

            // ErrorData is still empty here, so the first title shows a count of 0; it is rebuilt
            // after each read and on each language change.
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Title", "count", $"{ErrorData.Count}");

            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) =>
                                    {
                                        Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Title", "count", $"{ErrorData.Count}");
                                    };

            RefreshErrorDataCommand = new RelayCommand(RefreshErrorDataAsync,
                                                       CanRefreshErrorData);
            srfErrorCollectionService.NewErrorDetected += SrfErrorCollectionService_NewErrorDetected;
            srfErrorCollectionService.NewScrErrorDetected += SrfErrorCollectionService_NewScrErrorDetected;
        }

        public void Close()
        {
            OnCloseRequested();
        }

        public void Focus()
        {
            OnFocusRequested();
        }

        void IWantToBeNotifiedWhenMyViewHasBeenLoaded.ViewLoaded()
        {
            SRFErrorCollectionService.Start();
            // RefreshErrorDataAsync is async void, so ViewLoaded returns at its first await, and
            // read failures are handled inside it.
            RefreshErrorDataAsync(null);
        }

        bool IWantToBeNotifiedWhenMyViewIsBeingClosed.CanCloseView()
        {
            // Closing is refused while a read runs, and the user is told to close once it
            // finishes.
            if (IsBusy)
            {
                DialogService.ShowInfo(Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Close after update hint.Text"),
                                       Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Close after update hint.Title"));
                return false;
            }

            return true;
        }

        void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed()
        {
            SRFErrorCollectionService.Stop();
            SRFErrorCollectionService.NewErrorDetected -= SrfErrorCollectionService_NewErrorDetected;
            SRFErrorCollectionService.NewScrErrorDetected -= SrfErrorCollectionService_NewScrErrorDetected;
            Tx.DictionaryChanged -= _dictionaryChangedHandler;

            ErrorData.Clear();
            SRFErrors.Clear();

            OnClosed();
        }

        /// <summary>
        /// Async void because it is the command's execute delegate; no caller can observe its
        /// exceptions, so the read is wrapped in its own catch.
        /// </summary>
        private async void RefreshErrorDataAsync(object parameter)
        {
            IsBusy = true;

            try
            {
                try
                {
                    ProgressViewModel.Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Progress.Text");
                    ProgressViewModel.Progress = 0;
                    ProgressViewModel.IsVisible = true;

                    // Progress<T> posts reports to the synchronization context that is current
                    // when it is created; fractions are scaled to percent, e.g. 0.25 becomes 25.
                    var progress = new Progress<double>(value => ProgressViewModel.Progress = value * 100);

                    // ConfigureAwait(true) resumes on the captured context, so the collection
                    // changes below happen there.
                    var readResult = await CommunicationService.GetErrorDataAsync(progress)
                                                               .ConfigureAwait(true);
                    // Index numbers the records 0, 1, 2… in the order the service returned them.
                    var sdiErrorData = readResult.ErrorData.Select((e, index) => new ErrorDataViewModel(e) { Index = index }).ToArray();

                    ErrorData.Clear();
                    foreach (ErrorDataViewModel errorData in sdiErrorData)
                    {
                        ErrorData.Add(errorData);
                    }

                    // The records in a faulted result are listed before the error is shown.
                    if (readResult.IsFaulted)
                    {
                        await DialogService.ShowErrorAsync(readResult.Exception.ToDetailledString(),
                                                           Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Error data reading error.Title"),
                                                           Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Error data reading error.Text")).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors that the read throws; records are built before the list is
                    // cleared, so a failure there leaves the previous list in place.
                    await DialogService.ShowErrorAsync(ex.ToDetailledString(),
                                                       Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Error data reading error.Title"),
                                                       Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Error Messages.Error data reading error.Text")).ConfigureAwait(true);
                }
            }
            finally
            {
                // IsBusy is cleared before the delay, so the refresh command becomes available
                // again while the bar is still showing.
                IsBusy = false;
                Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ErrorDataWindowViewModel.Title",
                             "count", $"{ErrorData.Count}");

                // Leaves the final progress on screen for 1.5 seconds before hiding it.
                await Task.Delay(1500).ConfigureAwait(true);
                ProgressViewModel.IsVisible = false;
            }
        }

        private bool CanRefreshErrorData(object parameter)
        {
            return CommunicationService.IsConnected
                   && !IsBusy;
        }

        private void SrfErrorCollectionService_NewErrorDetected(object sender, SRFErrorRecord errorRecord)
        {
            // Inserted at index 0 so the newest record comes first; the insert goes through
            // DispatcherHelper instead of running on the thread that raised the event.
            DispatcherHelper.RunAsync(() => SRFErrors.Insert(0, errorRecord));
        }

        private void SrfErrorCollectionService_NewScrErrorDetected(object sender, SRFErrorRecord errorRecord)
        {
            DispatcherHelper.RunAsync(() => SCRErrors.Insert(0, errorRecord));
        }

        public ICommand RefreshErrorDataCommand { get; }

        protected IDialogService DialogService { get; }
        protected SRFErrorCollectionService SRFErrorCollectionService { get; }
        protected ICommunicationService CommunicationService { get; }
    }
}
