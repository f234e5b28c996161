using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Selvinix.Controls;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.Controls
{
    /// <summary>
    ///     Interaktionslogik für "SerialConnectionSettingsControl.xaml".
    /// </summary>
    public partial class SerialConnectionSettingsControl : BaseUserControl
    {
        #region Eigenschaften und Felder fuer die Abhaengigkeit

        #region Ports

        /// <summary>
        ///     Gibt die verfuegbaren verbindungen zurueck oder (seltener) legt sie fest.
        /// </summary>
        /// <seealso cref="PortsProperty" />
        public IEnumerable<string> Ports
        {
            get => (IEnumerable<string>) GetValue(PortsProperty);
            // Each dependency-property callback in this class also forwards the change to
            // OnPropertyChanged, so listeners of the base class see updates that arrive through
            // bindings.
            set => SetValue(PortsProperty, value);
        }

        /// <summary>
        ///     Identifiziert die <see cref="Ports" />-Abhängigkeitseigenschaft. Dieses Feld ist schreibgeschützt.
        /// </summary>
        /// <seealso cref="Ports" />
        public static readonly DependencyProperty PortsProperty = DependencyProperty.Register(
            "Ports", typeof(IEnumerable<string>), typeof(SerialConnectionSettingsControl),
            new PropertyMetadata(PortsProperty_Changed));

        /// <summary>
        ///     Wird aufgerufen, wenn sich die Eigenschaft <see cref="Ports" /> verändert.
        /// </summary>
        /// <param name="d">Das Objekt dessen <see cref="Ports" />-Eigenschaft sich verändert hat.</param>
        /// <param name="e">Debuginformationen über die Änderung der Eigenschaft.</param>
        private static void PortsProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialConnectionSettingsControl) d).OnPropertyChanged(nameof(Ports));
        }

        #endregion

        #region SelectedPort

        /// <summary>
        ///     Gibt die ausgewählte Verbindung zurück oder (seltener) legt sie fest.
        /// </summary>
        /// <seealso cref="SelectedPortProperty" />
        public string SelectedPort
        {
            get => (string) GetValue(SelectedPortProperty);

            set
            {
                // This check runs only when code assigns the CLR property. WPF bindings, including
                // the two-way ComboBox binding, call SetValue directly and bypass it. Contains
                // compares with the default string equality, so "COM3" and "com3" are different
                // ports. Assigning null throws unless Ports contains null; so does any port while
                // Ports is not set.
                if (Ports?.Contains(value) == true)
                    SetValue(SelectedPortProperty, value);
                else
                {
                    // Tx.T fills the named placeholders "port" and "portsPropertyName" into the
                    // localized message.
                    throw new ArgumentOutOfRangeException(nameof(SelectedPort), Tx.T(
                        "SDI.Diagnostic.WPF:Controls.SerialConnectionSettingsControl.Error Messages.SelectedPortSetArgumentOutOfRangeException.Message",
                        "port", value,
                        "portsPropertyName", nameof(Ports)));
                }
            }
        }

        /// <summary>
        ///     Identifiziert die <see cref="SelectedPort" />-Abhängigkeitseigenschaft. Dieses Feld ist schreibgeschützt.
        /// </summary>
        /// <seealso cref="SelectedPort" />
        public static readonly DependencyProperty SelectedPortProperty = DependencyProperty.Register(
            "SelectedPort", typeof(string), typeof(SerialConnectionSettingsControl),
            new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                SelectedPortProperty_Changed));

        /// <summary>
        ///     Wird aufgerufen, wenn sich die Eigenschaft <see cref="SelectedPort" /> verändert.
        /// </summary>
        /// <param name="d">Das Objekt dessen <see cref="SelectedPort" />-Eigenschaft sich verändert hat.</param>
        /// <param name="e">Debuginformationen über die Änderung der Eigenschaft.</param>
        private static void SelectedPortProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialConnectionSettingsControl) d).OnPropertyChanged(nameof(SelectedPort));
        }

        #endregion

        #region RefreshPortsCommand

        /// <summary>
        ///     Gibt das Kommando, welches geladen wird, wenn die <see cref="System.Windows.Controls.Button" />-Taste, welche die <see cref="Ports" />
        ///     aktualisiert, durch den Nutzer ausgelöst wird, zurück oder legt dieses fest.
        /// </summary>
        /// <seealso cref="RefreshPortsCommandProperty" />
        public ICommand RefreshPortsCommand
        {
            // The refresh button sets no CommandParameter, so this command receives null in both
            // CanExecute and Execute.
            get => (ICommand) GetValue(RefreshPortsCommandProperty);
            set => SetValue(RefreshPortsCommandProperty, value);
        }

        /// <summary>
        ///     Identifiziert die <see cref="RefreshPortsCommand" />-Abhängigkeitseigenschaft. Dieses Feld ist schreibgeschützt.
        /// </summary>
        /// <seealso cref="RefreshPortsCommand" />
        public static readonly DependencyProperty RefreshPortsCommandProperty = DependencyProperty.Register(
            "RefreshPortsCommand", typeof(ICommand), typeof(SerialConnectionSettingsControl),
            new PropertyMetadata(RefreshPortsCommandProperty_Changed));

        /// <summary>
        ///     Wird aufgerufen, wenn sich die Eigenschaft <see cref="RefreshPortsCommand" /> verändert.
        /// </summary>
        /// <param name="d">Das Objekt dessen <see cref="RefreshPortsCommand" />-Eigenschaft sich verändert hat.</param>
        /// <param name="e">Debuginformationen über die Änderung der Eigenschaft.</param>
        private static void RefreshPortsCommandProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialConnectionSettingsControl) d).OnPropertyChanged(nameof(RefreshPortsCommand));
        }

        #endregion

        #region ConnectCommand

        /// <summary>
        ///     Gibt das Kommando, welches geladen wird, wenn die <see cref="System.Windows.Controls.Button" />-Taste, welche die Verbindung herstellt,
        ///     durch den Nutzer ausgelöst wird, zurück, oder legt dieses fest.
        /// </summary>
        /// <seealso cref="ConnectCommandProperty" />
        public ICommand ConnectCommand
        {
            // The connect button passes SelectedPort as CommandParameter, which is null while
            // nothing is selected. CanExecute sees the same value, so the command can disable the
            // button until a port is chosen.
            get => (ICommand) GetValue(ConnectCommandProperty);
            set => SetValue(ConnectCommandProperty, value);
        }

        /// <summary>
        ///     Identifiziert die <see cref="ConnectCommand" />-Abhängigkeitseigenschaft. Dieses Feld ist schreibgeschützt.
        /// </summary>
        /// <seealso cref="ConnectCommand" />
        public static readonly DependencyProperty ConnectCommandProperty = DependencyProperty.Register(
            "ConnectCommand", typeof(ICommand), typeof(SerialConnectionSettingsControl),
            new PropertyMetadata(ConnectCommandProperty_Changed));

        /// <summary>
        ///     Wird aufgerufen, wenn sich die Eigenschaft <see cref="ConnectCommand" /> verändert.
        /// </summary>
        /// <param name="d">Das Objekt dessen <see cref="ConnectCommand" />-Eigenschaft sich verändert hat.</param>
        /// <param name="e">Debuginformationen über die Änderung der Eigenschaft.</param>
        private static void ConnectCommandProperty_Changed(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((SerialConnectionSettingsControl) d).OnPropertyChanged(nameof(ConnectCommand));
        }

        #endregion

        #endregion

        /// <summary>
        /// The XAML binds to this control's own properties through RelativeSource AncestorType, so
        /// it works independently of DataContext. Consumers bind Ports, SelectedPort and both
        /// commands on the control itself, and SelectedPort binds two-way by default.
        /// </summary>
        public SerialConnectionSettingsControl()
        {
            InitializeComponent();
        }
    }
}
