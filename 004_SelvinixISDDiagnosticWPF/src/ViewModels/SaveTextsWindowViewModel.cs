/*
 * Backs a dialog that lets the user pick circuits and write them to a .sirf file. The constructor
 * wraps each circuit's model in a SelectableCircuit, preselected, and passes its change
 * notifications on to this view model. OK asks for a path, serializes only the selected circuits,
 * shows a success message and raises CloseRequested. Cancel only raises CloseRequested. IsBusy
 * blocks both commands while a save is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;

using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// Provides a view model for <see cref="Views.SaveTextsWindow"/>.
    /// </summary>
    class SaveTextsWindowViewModel : BaseViewModel, ICanCloseViews
    {
        // ----- Constructors -----

        public SaveTextsWindowViewModel(IEnumerable<CircuitViewModel> circuits, SerializationService serializationService,
            IDialogService dialogService)
        {
            // circuits is checked by hand rather than with ?? because it is only projected below,
            // not stored.
            if (circuits == null)
                throw new ArgumentNullException(nameof(circuits));
            SerializationService = serializationService ?? throw new ArgumentNullException(nameof(serializationService));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // select all circuits by default
            Circuits = circuits.Select(circuit => new SelectableCircuit(circuit.ModelObject) { IsSelected = true }).
                ToArray();
            // Toggling a checkbox only changes SelectedCircuits, while replacing a wrapped circuit
            // changes both lists, hence the two separate cases.
            foreach (var circuit in Circuits)
            {
                circuit.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(SelectableCircuit.IsSelected))
                    {
                        OnPropertyChanged(nameof(SelectedCircuits));
                    }
                    if (e.PropertyName == nameof(SelectableCircuit.Value))
                    {
                        OnPropertyChanged(nameof(Circuits));
                        OnPropertyChanged(nameof(SelectedCircuits));
                    }
                };
            }

            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Title");
            // The title is looked up again whenever the Tx dictionary changes, so a language
            // switch updates the window caption.
            Tx.DictionaryChanged += (sender, e) => Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Title");

            OKCommand = new RelayCommand(OK, CanOK);
            CancelCommand = new RelayCommand(Cancel, CanCancel);
        }

        // ----- Event handling -----

        public event EventHandler CloseRequested;

        /// <summary>
        /// With no subscriber the null-conditional call does nothing, so the window then stays
        /// open.
        /// </summary>
        protected void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        // ----- Properties -----

        public IEnumerable<SelectableCircuit> Circuits { get; }

        /// <summary>
        /// The query runs again on every read, so it always reflects the current IsSelected flags;
        /// CanOK and serialization each enumerate it afresh.
        /// </summary>
        public IEnumerable<Circuit> SelectedCircuits => Circuits.Where(circuit => circuit.IsSelected).
            Select(circuit => circuit.Value);

        protected SerializationService SerializationService { get; }

        protected IDialogService DialogService { get; }

        // ----- Commands -----

        public ICommand OKCommand { get; }

        /// <summary>
        /// Command handlers return void, so every exception is caught here; otherwise it would
        /// escape the async void method.
        /// </summary>
        async void OK(object parameter)
        {
            IsBusy = true;
            try
            {
                // Appending "|*.sirf" to the description forms a description|pattern filter pair
                // for the save dialog.
                var path = await DialogService.ShowSaveFileDialogAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.FilePickerDialog.Title"),
                    null, Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.FilePickerDialog.File description") + "|*.sirf");
                // A cancelled or blank path does nothing, and the window stays open.
                if (!String.IsNullOrWhiteSpace(path))
                {
                    // FileMode.Create truncates an existing file of the same name before writing.
                    using (var stream = new FileStream(path, FileMode.Create))
                    {
                        await SerializationService.SerializeAsync(stream, SelectedCircuits);
                    }

                    await DialogService.ShowInfoAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Success Message.Text"), Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Success Message.Title"));

                    // The window closes only after a successful save. The error path below leaves
                    // it open so the user can retry.
                    OnCloseRequested();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged first, then shown in detail to the user.
                this.Log(ex);
                await DialogService.ShowErrorAsync(ex.ToDetailledString(), Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Error Message.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.SaveTextsWindowViewModel.Error Message.Text"));
            }
            finally
            {
                IsBusy = false;
                // Asks WPF to re-evaluate CanOK and CanCancel now that IsBusy is false; otherwise
                // the buttons could stay disabled until the next input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// OK needs at least one ticked circuit; with none ticked there would be nothing to write.
        /// </summary>
        bool CanOK(object parameter) =>
            SelectedCircuits.Any() && !IsBusy;

        /// <summary>
        /// Gets called to close the window without doing anything.
        /// </summary>
        /// <param name="parameter">Not used. Should be <c>null</c>.</param>
        void Cancel(object parameter)
        {
            // No data is written. Both commands close the window through the same event.
            OnCloseRequested();
        }

        /// <summary>
        /// Gets called to check if <see cref="Cancel(object)"/> can be called.
        /// </summary>
        /// <param name="parameter">Not used. Should be <c>null</c>.</param>
        bool CanCancel(object parameter) =>
            !IsBusy;

        public ICommand CancelCommand { get; }
    }
    /// <summary>
    /// Pairs a Circuit with an IsSelected flag through Selectable&lt;Circuit&gt;. The dialog's
    /// constructor creates these with IsSelected already true.
    /// </summary>
    public class SelectableCircuit : Selectable<Circuit>
    {
        public SelectableCircuit() : base()
        {
        }

        public SelectableCircuit(Circuit value) : base(value)
        {
        }

    }
}
