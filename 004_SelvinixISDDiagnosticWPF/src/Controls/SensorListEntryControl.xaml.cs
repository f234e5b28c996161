using System;
using System.Windows;
using Selvinix.Controls;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;

namespace Selvinix.ISD.Diagnostic.WPF.Controls
{
    public partial class SensorListEntryControl : BaseUserControl
    {
        public SensorListEntryControl()
        {
            InitializeComponent();

            // Auf Aenderungen des "DataContext" reagieren.
            DataContextChanged += SensorListEntryControl_DataContextChanged;
            // Start in NotLoaded so the entry shows the loading look until a SensorViewModel is
            // assigned.
            NotLoaded.Activate(this, false);
        }

        /// <summary>
        ///     Aktualisiert den Ladezustand.
        /// </summary>
        private void UpdateLoadingState()
        {
            // Code im UI-Thread ausfuehren.
            if (!Dispatcher.CheckAccess())
            {
                // PropertyChanged may be raised on a worker thread. Invoke blocks that thread
                // until the state is applied on the UI thread, and the return stops the state
                // being evaluated a second time.
                Dispatcher.Invoke(new Action(UpdateLoadingState));
                return;
            }

            // ViewModel ermitteln.
            if (DataContext is SensorViewModel sensor)
            {
                // Der Sensor hat keinen Fehler beim Laden.
                if (!sensor.HasLoadingError)
                {
                    // Der Sensor ist geladen.
                    if (sensor.IsLoaded)
                        Loaded.Activate(this, true);
                    // Sensor wird noch geladen.
                    else
                        NotLoaded.Activate(this, true);
                }
                // Fehler beim Laden des Sensors.
                else
                    LoadingError.Activate(this, true);
            }
            // Sensor ist noch nicht geladen.
            else
                NotLoaded.Activate(this, true);
        }

        /// <summary>
        ///     "DataContext" hat geaendert.
        /// </summary>
        /// <param name="sender">Objekt, dass das Ereignis ausgeloest hat.</param>
        /// <param name="e">Ereignisdaten.</param>
        private void SensorListEntryControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Neuer "DataContext" gesetzt?.
            if (e.NewValue != null && e.NewValue is SensorViewModel)
            {
                ((SensorViewModel) e.NewValue).PropertyChanged += Sensor_PropertyChanged;
                // Apply the new sensor's state at once, because no PropertyChanged may follow for
                // values that are already set.
                UpdateLoadingState();
            }

            // Alter "DataContext" vorhanden?
            if (e.OldValue != null && e.OldValue is SensorViewModel)
                ((SensorViewModel) e.OldValue).PropertyChanged -= Sensor_PropertyChanged;
        }

        /// <summary>
        ///     Eigenschaft eines Sensors wurde geändert.
        /// </summary>
        /// <param name="sender">Objekt, dass das Ereignis ausgeloest hat.</param>
        /// <param name="e">Ereignisdaten.</param>
        private void Sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change re-evaluates the state. HasLoadingError takes precedence over
            // IsLoaded, and a DataContext that is not a SensorViewModel shows NotLoaded.
            UpdateLoadingState();
        }
    }
}
