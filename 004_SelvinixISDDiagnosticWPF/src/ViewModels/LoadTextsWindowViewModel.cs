using Selvinix.ISD.Diagnostic.Models.SavedState;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// View model of the load texts windows.
    /// </summary>
    internal class LoadTextsWindowViewModel : BaseViewModel, ICanCloseViews
    {
        #region Private Fields

        private string _filepath;
        private IEnumerable<SelectableSavedCircuit> _savedCircuits;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// The progress text is localized once at creation. Unlike Title, it is not refreshed when
        /// the dictionary changes.
        /// </summary>
        public ProgressViewModel ProgressViewModel { get; } = new ProgressViewModel()
        {
            Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Progress.Text")
        };

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadTextsWindowViewModel"/> class.
        /// </summary>
        /// <param name="circuits">The circuits to update.</param>
        /// <param name="serializationService">The service to serialize and deserialize data.</param>
        /// <param name="dialogService">The dialog service.</param>
        public LoadTextsWindowViewModel(IEnumerable<CircuitViewModel> circuits, SerializationService serializationService, IDialogService dialogService)
        {
            // The circuits are copied into an array so that the sequence is enumerated once. This
            // makes the subscriptions below and the lookups in OK use exactly the same items.
            Circuits = circuits?.ToArray() ?? throw new ArgumentNullException(nameof(circuits));
            SerializationService = serializationService ?? throw new ArgumentNullException(nameof(serializationService));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Set the window title
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Title");

            // Update dynamic strings when dictionary is changed.
            Tx.DictionaryChanged += (sender, e) =>
            {
                Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Title");
            };

            // Load circuits when the file path is changed
            PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == nameof(Filepath))
                {
                    if (File.Exists(Filepath))
                    {
                        try
                        {
                            // The await sits inside the using block, so the stream stays open
                            // until deserialization completes. If the file vanished after the
                            // Exists check, opening fails and the general catch below handles it.
                            using (Stream readingStream = new FileStream(Filepath, FileMode.Open, FileAccess.Read))
                            {
                                // Deserialize data
                                State state = await SerializationService.DeserializeAsync(readingStream);

                                // Copy circuits
                                SavedCircuits = state.Circuits.Select(circuit => new SelectableSavedCircuit(circuit) { IsSelected = true }).ToArray();
                            }
                        }
                        catch (InvalidDataException e2)
                        {
                            this.Log(e2);
                            // On failure the list becomes an empty array rather than null, so
                            // circuits from a previously loaded file can no longer be applied.
                            SavedCircuits = new SelectableSavedCircuit[] { };
                            await DialogService.ShowErrorAsync(e2.ToDetailledString(), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.File to load contains faulty data.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.File to load contains faulty data.Text"));
                        }
                        catch (Exception e2)
                        {
                            this.Log(e2);
                            SavedCircuits = new SelectableSavedCircuit[] { };
                            await DialogService.ShowErrorAsync(e2.ToDetailledString(), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.Open file error.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.Open file error.Text"));
                        }
                    }
                    else
                    {
                        SavedCircuits = new SelectableSavedCircuit[] { };
                    }
                }
            };

            foreach (var circuit in Circuits)
            {
                circuit.PropertyChanged += (sender, e) => 
                {
                    // Propagate selection changes
                    if (e.PropertyName == nameof(CircuitViewModel.IsSelected))
                    {
                        // SelectedCircuits is computed on every read and has no notification of
                        // its own, so bindings are told to re-read it here.
                        OnPropertyChanged(nameof(SelectedCircuits));
                    }

                    // Propagate changes of circuit apply to original circuit data
                    else if (e.PropertyName == nameof(Selectable<object>.Value))
                    {
                        OnPropertyChanged(nameof(Circuits));
                        OnPropertyChanged(nameof(SelectedCircuits));
                    }
                };
            }

            PickFileToLoadCommand = new RelayCommand(PickFileToLoad, CanPickFileToLoad);
            OKCommand = new RelayCommand(OK, CanOK);
            CancelCommand = new RelayCommand(Cancel, CanCancel);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// All circuits to update by loading.
        /// </summary>
        public IEnumerable<CircuitViewModel> Circuits { get; }

        /// <summary>
        /// The path and name of the file to load.
        /// </summary>
        public string Filepath
        {
            get { return _filepath; }
            set
            {
                // The comparison is ordinal, so a path that differs only in case counts as new and
                // triggers a reload.
                if (string.Equals(_filepath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filepath = value;

                OnPropertyChanged(nameof(Filepath));
            }
        }

        /// <summary>
        /// All circuits from the saved circuits.
        /// </summary>
        public IEnumerable<SelectableSavedCircuit> SavedCircuits
        {
            get { return _savedCircuits; }
            private set
            {
                // Every assignment in this class passes a newly created array, so each reload
                // passes this check and raises both notifications.
                if (Equals(_savedCircuits, value))
                {
                    return;
                }

                _savedCircuits = value;
                // SelectedCircuits is derived from SavedCircuits and must be announced together
                // with it.
                OnPropertyChanged(nameof(SelectedCircuits));
                OnPropertyChanged(nameof(SavedCircuits));
            }
        }

        /// <summary>
        /// All selected circuits from the saved circuits.
        /// </summary>
        public IEnumerable<Circuit> SelectedCircuits
        {
            get
            {
                // SavedCircuits is null until a file is loaded, and that case is treated as empty.
                // The query is re-evaluated on each enumeration, so selection changes show up
                // immediately.
                return (SavedCircuits ?? Enumerable.Empty<SelectableSavedCircuit>()).Where(circuit => circuit.IsSelected).Select(circuit => circuit.Value);
            }
        }

        /// <summary>
        /// Command to pick a file to load.
        /// </summary>
        public ICommand PickFileToLoadCommand { get; }

        /// <summary>
        /// Command to confirm the changes.
        /// </summary>
        public ICommand OKCommand { get; }

        /// <summary>
        /// Command to cancel.
        /// </summary>
        public ICommand CancelCommand { get; }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// The serialization service.
        /// </summary>
        protected SerializationService SerializationService { get; }

        /// <summary>
        /// The dialog service.
        /// </summary>
        protected IDialogService DialogService { get; }

        #endregion Protected Properties

        #region Public Event Handler

        /// <inheritdoc />
        public event EventHandler CloseRequested;

        #endregion Public Event Handler

        #region Commands

        /// <summary>
        /// Pick a file which to load circuits from.
        /// </summary>
        /// <param name="parameter"></param>
        private async void PickFileToLoad(object parameter)
        {
            try
            {
                // Select the file
                string filepath = await DialogService.ShowOpenFileDialogAsync(
                     null,
                     null,
                     Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.FilePickerDialog.File description") + "|*.sirf",
                     null);

                if (!string.IsNullOrWhiteSpace(filepath))
                {
                    Filepath = filepath;
                }
            }
            catch (Exception e)
            {
                this.Log(e);
                await DialogService.ShowErrorAsync(e.ToDetailledString(), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.An error occurred.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.An error occurred.Text"));
            }
        }

        /// <summary>
        /// Check if file can be picked.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanPickFileToLoad(object parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Confirm the changes and commit the loaded texts to the circuits and sensors.
        /// </summary>
        /// <param name="parameter"></param>
        private async void OK(object parameter)
        {
            // IsBusy disables picking, OK and Cancel until the commit ends. The finally block
            // resets it on both success and failure.
            IsBusy = true;
            this.ProgressViewModel.Progress = 0.0;
            this.ProgressViewModel.IsVisible = true;

            try
            {

                double currentProgress = 0.0;
                // Each circuit commit and each sensor commit counts as one step. For example, 2
                // selected circuits with 3 and 5 sensors give 10 steps of 0.1 each. CanOK needs a
                // selected circuit, so the divisor is never 0.
                double progressPerStep = 1.0 / (SelectedCircuits.Count() + SelectedCircuits.Sum(c => c.Sensors.Length));
                // A commit's own progress from 0 to 1 is scaled into the share of its current
                // step. currentProgress is read at the time each callback runs.
                var progress = new Progress<double>(value =>
                {
                    this.ProgressViewModel.Progress = currentProgress + progressPerStep * value;
                });

                // SelectedCircuits is a live query, so it is snapshotted before the awaits. A
                // selection change during the commits would otherwise alter the sequence being
                // iterated.
                foreach (var circuit in SelectedCircuits.ToArray())
                {
                    var safeCircuitCopy = circuit;

                    // Find matching circuit and set saved values
                    var foundCircuit = Circuits.FirstOrDefault(c => c.ID == safeCircuitCopy.ID);
                    if (foundCircuit != null)
                    {
                        foundCircuit.Name = safeCircuitCopy.Name;
                        foundCircuit.Info = safeCircuitCopy.Info;
                        foundCircuit.MachineName = safeCircuitCopy.MachineName;
                        foundCircuit.MachinePosition = safeCircuitCopy.MachinePosition;
                        // Commits are awaited one at a time, so a circuit is written before its
                        // sensors. A failure stops the remaining commits, and those already done
                        // stay applied.
                        await foundCircuit.ModelObject.CommitAsync(progress);
                        currentProgress += progressPerStep;

                        // Find matching sensors and set saved values
                        foreach (var sensor in safeCircuitCopy.Sensors)
                        {
                            var safeSensorCopy = sensor;

                            var foundSensor = foundCircuit.Sensors.FirstOrDefault(s => s.ID == safeSensorCopy.ID);
                            if (foundSensor != null)
                            {
                                foundSensor.Name = safeSensorCopy.Name;
                                foundSensor.Position = safeSensorCopy.Position;
                                await foundSensor.ModelObject.CommitAsync(progress);
                                currentProgress += progressPerStep;
                            }
                        }
                    }
                }
                // This fills the bar even when unmatched items left their steps uncounted.
                ProgressViewModel.Progress = 1.0;



                // The window is asked to close before the success message is shown.
                OnCloseRequested();
                await DialogService.ShowInfoAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Success Message.Text"), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Success Message.Title"));
            }
            catch (Exception e)
            {
                this.Log(e);
                await DialogService.ShowErrorAsync(e.ToDetailledString(), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.Load file error.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.LoadTextsWindowViewModel.Error Messages.Load file error.Text"));
            }
            finally
            {
                ProgressViewModel.IsVisible = false;

                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Check if changes can be accepted.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanOK(object parameter)
        {
            return SelectedCircuits.Any() && !IsBusy;
        }

        /// <summary>
        /// Cancel the changes and close the window.
        /// </summary>
        /// <param name="parameter"></param>
        private void Cancel(object parameter)
        {
            OnCloseRequested();
        }

        /// <summary>
        /// Check if changes can be canceled.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanCancel(object parameter)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Called when the close dialog is requested.
        /// </summary>
        protected void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion Commands
    }

    /// <summary>
    /// A selectable saved circuit
    /// </summary>
    public class SelectableSavedCircuit : Selectable<Circuit>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectableSavedCircuit"/> class.
        /// </summary>
        public SelectableSavedCircuit() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectableSavedCircuit"/> class.
        /// </summary>
        /// <param name="value">The circuit to select or unselect.</param>
        public SelectableSavedCircuit(Circuit value) : base(value) { }

        #endregion Public Constructors
    }
}
