/*
 * Edits a circuit through a clone of its model. The bound properties Name, Info, MachineName,
 * MachinePosition and Sensors all read and write ModelCopy, and IsDirty combines the copy's flag
 * with each sensor's. OK and Cancel only raise ButtonClicked with true or false. CommitAsync
 * writes the copy and then each sensor, reports progress and raises CommittedChanges. When the
 * view tries to close, CanCloseView uses the override value if one is set; otherwise it may ask
 * about unsaved edits and save them before returning. ViewClosed removes the constructor's
 * subscriptions and raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;

#pragma warning disable CS1591

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class EditCircuitViewModel
        : BaseViewModel<Circuit, Circuit>,
          ICanOverrideCloseValues,
          ICanCloseViews,
          IWantToBeNotifiedWhenMyViewIsBeingClosed,
          IWantToBeNotifiedWhenMyViewHasBeenClosed
    {
        /// <summary>
        /// Set by OnButtonClicked; when true, CanCloseView lets the view close without asking about
        /// unsaved changes, so closing after Cancel discards edits silently.
        /// </summary>
        private bool _clickedCancel;
        private bool? _canCloseViewOverrideValue;
        /// <summary>
        /// Kept so that ViewClosed can remove the very same delegate from the static
        /// Tx.DictionaryChanged event; a second lambda with the same body would not match, and the
        /// subscription would stay.
        /// </summary>
        private readonly EventHandler _dictionaryChangedHandler;

        /// <summary>
        /// A bool? that allows to override the value of method <see cref="IWantToBeNotifiedWhenMyViewIsBeingClosed.CanCloseView"/>.
        /// <para/>
        /// If it is not <see langword="null"/>, that value is returned by the method and no other checking is done.
        /// </summary>
        bool? ICanOverrideCloseValues.CanCloseViewOverrideValue
        {
            get { return _canCloseViewOverrideValue; }
            set
            {
                // Skips the notification when nothing changes, including null to null.
                if (Nullable.Equals(_canCloseViewOverrideValue, value))
                {
                    return;
                }
                _canCloseViewOverrideValue = value;
                OnPropertyChanged(nameof(ICanOverrideCloseValues.CanCloseViewOverrideValue));
            }
        }

        public event EventHandler<bool> ButtonClicked;

        protected void OnButtonClicked(bool clickedOK)
        {
            // Stored before the event is raised, so a close started synchronously by a handler
            // already knows which button was pressed.
            _clickedCancel = !clickedOK;
            ButtonClicked?.Invoke(this, clickedOK);
        }

        public event EventHandler CommittedChanges;

        protected void OnCommittedChanges()
        {
            // Handed to DispatcherHelper instead of being raised inline, because CommitAsync can
            // reach this point on a thread-pool thread after its ConfigureAwait(false) awaits.
            DispatcherHelper.RunAsync(() => CommittedChanges?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler CloseRequested;

        protected void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Closed;

        private void OnClosed()
        {
            DispatcherHelper.RunAsync(() => Closed?.Invoke(this, EventArgs.Empty));
        }

        public EditCircuitViewModel(Circuit model, Func<bool> isConnectedFunction, IDialogService dialogService)
            : base(model)
        {
            if (isConnectedFunction == null)
            {
                throw new ArgumentNullException(nameof(isConnectedFunction));
            }

            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Title",
                         "id", $"{model.ID + 1}"); // Circuit IDs start at 0

            // Rebuilds the title whenever the Tx language dictionary changes.
            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) =>
                                    {
                                        Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Title",
                                                     "id", $"{model.ID + 1}"); // Circuit IDs start at 0
                                    };

            // Edits made through this view model's properties go to this clone, not to the model
            // passed in.
            ModelCopy = model.Clone();

            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // A property change on any of these sensors only re-raises IsDirty; the matching
            // removal is in ViewClosed.
            foreach (Sensor s in model.Sensors)
            {
                s.PropertyChanged += Sensor_PropertyChanged;
            }

            OKCommand = new RelayCommand(p =>
                                         {
                                             OnButtonClicked(true);
                                         },
                                         p =>
                                         {
                                             // Evaluated on every requery, so the connection
                                             // function runs each time; OK is enabled only with
                                             // unsaved edits, a live connection and no running
                                             // task.
                                             return IsDirty
                                                    && isConnectedFunction.Invoke()
                                                    && !IsBusy;
                                         });

            CancelCommand = new RelayCommand(p =>
                                         {
                                             OnButtonClicked(false);
                                         },
                                         p =>
                                         {
                                             return !IsBusy;
                                         });
        }

        public async Task CommitAsync(IProgress<double> progress = null)
        {
            // With nothing to save, returns without BeginTask and without raising
            // CommittedChanges.
            if (!IsDirty)
            {
                return;
            }

            BeginTask();
            
            progress?.Report(0);

            try
            {
                await ModelCopy.CommitAsync().ConfigureAwait(false);
                var currentProgress = 0.1;
                progress?.Report(currentProgress);

                // The first 10% goes to the circuit and the rest is split evenly over the sensors;
                // with three sensors each gets 0.3, covering 0.1–0.4, 0.4–0.7 and 0.7–1.0. With no
                // sensors the division gives infinity, but the loop never runs and 1 is still
                // reported.
                var progressPerSensor = (1 - currentProgress) / Sensors.Count();
                // Maps a sensor's own 0–1 progress into its slice; sensorBase is captured by value
                // at each call, so later increments of currentProgress do not shift an earlier
                // slice.
                Func<double, Progress<double>> subProgress = sensorBase => new Progress<double>(value => progress?.Report(sensorBase + (value * progressPerSensor)));
                foreach (Sensor s in Sensors)
                {
                    await s.CommitAsync(subProgress(currentProgress)).ConfigureAwait(false);
                    currentProgress += progressPerSensor;
                    progress?.Report(currentProgress);
                }

                progress?.Report(1);
            }
            finally
            {
                // Runs even when a commit throws: the busy state is cleared and CommittedChanges
                // is still raised, while the exception continues to the caller.
                EndTask();
                OnCommittedChanges();
            }
        }

        public void Close()
        {
            OnCloseRequested();
        }

        bool IWantToBeNotifiedWhenMyViewIsBeingClosed.CanCloseView()
        {
            if (((ICanOverrideCloseValues)this).CanCloseViewOverrideValue is bool b)
            {
                return b;
            }

            // Asks only when there are unsaved edits and Cancel was not the button that was
            // clicked.
            if (IsDirty
                && !_clickedCancel)
            {
                switch (DialogService.AskUser(Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Text"),
                                              new Dictionary<string, string>
                                              {
                                                  { Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Save changes.Title"),
                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Save changes.Text") },
                                                  { Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Discard changes.Title"),
                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Discard changes.Text") },
                                                  { Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Cancel.Title"),
                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Answers.Cancel.Text") }
                                              },
                                              Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Title"),
                                              Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Unsaved changes dialog.Headline")))
                {
                    case 0: // Save changes
                        // CanCloseView must return a bool synchronously, so the commit runs on the
                        // thread pool while this thread blocks; because it starts outside this
                        // thread's synchronization context, its awaits do not need the blocked
                        // thread to resume.
                        var task = Task.Run(async () => { await CommitAsync(); });
                        try
                        {
                            task.Wait();
                        }
                        catch (AggregateException)
                        {
                            // The fault is reported below.
                        }

                        // A failed save keeps the view open, so the edits are not lost.
                        if (task.IsFaulted)
                        {
                            DialogService.ShowError(Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Error Messages.Apply data error.Detailled text",
                                                         "exceptionMessage", task.Exception.ToDetailledString()),
                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Error Messages.Apply data error.Title"),
                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.EditCircuitViewModel.Error Messages.Apply data error.Text"));
                            return false;
                        }

                        return true;

                    case 1: // Discard changes
                        return true;

                    default: // Cancel, or the question dismissed (-1)
                        return false;
                }
            }

            return true;
        }

        void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed()
        {
            // Without these removals, the static Tx event and the sensors would keep referencing
            // this view model.
            Tx.DictionaryChanged -= _dictionaryChangedHandler;
            foreach (Sensor s in ModelObject.Sensors)
            {
                s.PropertyChanged -= Sensor_PropertyChanged;
            }

            OnClosed();
        }

        private void Sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// Each setter writes through to ModelCopy and raises IsDirty even when the value did not
        /// change.
        /// </summary>
        public string Name { get { return ModelCopy.Name; } set { if (value != Name) { ModelCopy.Name = value; OnPropertyChanged(nameof(Name)); } OnPropertyChanged(nameof(IsDirty)); } }
        public string Info { get { return ModelCopy.Info; } set { if (value != Info) { ModelCopy.Info = value; OnPropertyChanged(nameof(Info)); } OnPropertyChanged(nameof(IsDirty)); } }
        public string MachineName { get { return ModelCopy.MachineName; } set { if (value != MachineName) { ModelCopy.MachineName = value; OnPropertyChanged(nameof(MachineName)); } OnPropertyChanged(nameof(IsDirty)); } }
        public string MachinePosition { get { return ModelCopy.MachinePosition; } set { if (value != MachinePosition) { ModelCopy.MachinePosition = value; OnPropertyChanged(nameof(MachinePosition)); } OnPropertyChanged(nameof(IsDirty)); } }
        public IEnumerable<Sensor> Sensors => ModelCopy.Sensors;

        public bool IsDirty => ModelCopy.IsDirty || Sensors.Any(s => s.IsDirty);

        public ICommand OKCommand { get; }
        public ICommand CancelCommand { get; }

        protected Circuit ModelCopy { get; }
        protected IDialogService DialogService { get; }
    }
}
