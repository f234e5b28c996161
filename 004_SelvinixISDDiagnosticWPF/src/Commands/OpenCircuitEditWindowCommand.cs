using System;
using System.Windows.Input;
using System.Windows.Markup;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;

namespace Selvinix.ISD.Diagnostic.WPF.Commands
{
    /// <summary>
    ///     Erstellt einen Befehl, um ein Circuit Editingfenster zu öffnen.
    /// </summary>
    internal class OpenCircuitEditWindowCommand : MarkupExtension, ICommand
    {
        /// <summary>
        /// Static event: every instance created in XAML reports through it, so one subscriber
        /// serves all of them. Handlers stay attached for the life of the process unless they are
        /// removed.
        /// </summary>
        public static event EventHandler<CircuitViewModel> Executed;

        /// <summary>
        ///     Führt den Befehl aus.
        /// </summary>
        /// <param name="parameter">Befehlsspezifische Parameter.</param>
        public void Execute(object parameter)
        {
            // Guards direct calls. WPF checks CanExecute before invoking, but code can call
            // Execute with any parameter, and the cast below needs a CircuitViewModel.
            if (!CanExecute(parameter))
                return;

            Executed?.Invoke(this, (CircuitViewModel) parameter);
        }

        /// <summary>
        ///     Gibt an, ob der Befehl an der aktuellen Stelle ausgeführt werden kann.
        /// </summary>
        /// <param name="parameter">Befehlsspezifische Parameter.</param>
        /// <returns>
        ///     Gibt "true" zurück, wenn der Befehl in seinem gegenwärtigen Zustand ausgeführt werden kann, wenn nicht,
        ///     wird "false" zurückgegeben.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            return (parameter != null && parameter is CircuitViewModel);
        }

        /// <summary>
        ///     Gibt den Wert für die erweiterte Eigenschaft für das WPF-Objekt zurück.
        /// </summary>
        /// <param name="serviceProvider">Der Dienstanbieter.</param>
        /// <returns>
        ///     Der Wert des Markup-Erweiterungsobjekts. Normaler Weise ist das die Instanz des Markup-Erweiterungsobjekts.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance lets the type be used as a markup extension directly in a
            // Command attribute, with each use creating its own instance.
            return this;
        }

        /// <summary>
        ///     Tritt auf, wenn sich Änderungen auswirken, ob der Befehl ausgeführt werden sollte.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // CommandManager keeps RequerySuggested handlers as weak references, so bound buttons
            // re-query on input and focus changes without being kept alive by this command.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
