/*
 * Colors a Rectangle by the worst state among the sensor view models attached to it through the
 * Sensors property. Setting that property subscribes to the collection's change events and to each
 * sensor's PropertyChanged. It also fills two static maps, sensor to collection and collection to
 * rectangle. A sensor or collection event walks these maps back to its rectangle and queues
 * SetFill through DispatcherHelper. SetFill recomputes the brush from every sensor the rectangle
 * currently holds. The maps are shared by all rectangles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using Selvinix.ISD.Diagnostic.WPF.Converters;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.Behaviors
{
    internal static class CircuitTabHeaderColorBehavior
    {
        /// <summary>
        /// Lets collection and sensor events find the rectangle to repaint. An entry is added when
        /// a collection is assigned to Sensors and removed when that assignment is replaced.
        /// </summary>
        private static readonly Dictionary<IEnumerable<SensorViewModel>, Rectangle> _sensorCollectionRectangleMap =
            new Dictionary<IEnumerable<SensorViewModel>, Rectangle>();

        /// <summary>
        /// Lets Sensor_PropertyChanged find a sensor's collection, and from it the rectangle. It
        /// holds one collection per sensor.
        /// </summary>
        private static readonly Dictionary<SensorViewModel, IEnumerable<SensorViewModel>> _sensorSensorCollectionMap =
            new Dictionary<SensorViewModel, IEnumerable<SensorViewModel>>();

        /// <summary>
        /// Serializes the map updates in Sensors_Changed.
        /// </summary>
        private static readonly object _lockObject = new object();
        public static readonly DependencyProperty SensorsProperty;

        static CircuitTabHeaderColorBehavior()
        {
            // No default value is given, so the default is null and the first non-null assignment
            // raises Sensors_Changed.
            SensorsProperty = DependencyProperty.RegisterAttached(
                "Sensors", typeof(IEnumerable<SensorViewModel>), typeof(CircuitTabHeaderColorBehavior),
                new PropertyMetadata(Sensors_Changed));
        }

        public static IEnumerable<SensorViewModel> GetSensors(Rectangle rectangle)
        {
            // Returns null while nothing has been assigned.
            var result = (IEnumerable<SensorViewModel>) rectangle.GetValue(SensorsProperty);
            return result;
        }

        public static void SetSensors(Rectangle rectangle, IEnumerable<SensorViewModel> sensors)
        {
            rectangle.SetValue(SensorsProperty, sensors);
        }

        private static void Sensors_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a Rectangle are ignored and get no subscriptions.
            if (!(d is Rectangle rectangle))
                return;

            lock (_lockObject)
            {
                // Alte Einträge entfernen.
                if (e.OldValue != null)
                {
                    // The old collection is released before the new one is hooked. Reassigning the
                    // same kind of binding therefore never leaves two handlers on a collection.
                    var sensorCollection = (IEnumerable<SensorViewModel>) e.OldValue;
                    // Kollektionsereigensbehandlung entfernen.
                    if (sensorCollection is INotifyCollectionChanged observableCollection)
                        observableCollection.CollectionChanged -= Sensors_CollectionChanged;
                    // Einzelne Sensoren bereinigen.
                    foreach (var sensor in sensorCollection.ToArray())
                    {
                        // Each old sensor loses its handler and its map entry. Later changes on it
                        // no longer repaint this rectangle.
                        sensor.PropertyChanged -= Sensor_PropertyChanged;
                        _sensorSensorCollectionMap.Remove(sensor);
                    }

                    // Once this entry is gone, the old collection no longer resolves to any
                    // rectangle.
                    _sensorCollectionRectangleMap.Remove(sensorCollection);
                }

                // Neue Einträge hinzufügen.
                if (e.NewValue != null)
                {
                    var newValue = (IEnumerable<SensorViewModel>) e.NewValue;
                    // Kollektionsereigensbehandlung hinzufügen.
                    if (newValue is INotifyCollectionChanged observableCollection)
                        observableCollection.CollectionChanged += Sensors_CollectionChanged;
                    // Einzelne Sensoren vorbereiten.
                    foreach (var sensor in newValue.ToArray())
                    {
                        sensor.PropertyChanged += Sensor_PropertyChanged;
                        // The indexer overwrites an existing entry. A sensor placed in two
                        // collections maps only to the most recently assigned one.
                        _sensorSensorCollectionMap[sensor] = newValue;
                    }

                    // If one collection is given to two rectangles, only the last rectangle is
                    // repainted by its events.
                    _sensorCollectionRectangleMap[newValue] = rectangle;
                }


                // Farbe aktualsieren.
                DispatcherHelper.CheckBeginInvokeOnUI(() => { SetFill(rectangle); });
            }
        }

        /// <summary>
        ///     Wird aufgerufen, wenn die <see cref="SensorViewModel" />-Kollektion sich verändert hat.
        /// </summary>
        /// <param name="sender">Das Objekt der <see cref="SensorViewModel" />-Kollektion.</param>
        /// <param name="e">Debuginformationen über die Änderung der <see cref="SensorViewModel" />-Kollektion.</param>
        private static void Sensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the collection instance itself, the same object used as the key in
            // both maps.
            var sensors = (IEnumerable<SensorViewModel>) sender;
            switch (e.Action)
            {
                // Wird aufgerufen, wenn ein Element hinzugefügt worden ist.
                case NotifyCollectionChangedAction.Add:
                    foreach (SensorViewModel newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += Sensor_PropertyChanged;
                        // Dictionary.Add throws if the sensor is already mapped, for example when
                        // it appears in the collection twice.
                        _sensorSensorCollectionMap.Add(newItem, sensors);
                    }

                    break;
                // Wird aufgerufen, wenn ein Element entfernt worden ist.
                case NotifyCollectionChangedAction.Remove:
                    // Remove events without OldItems release nothing, but the fill is still
                    // recomputed below.
                    if (e.OldItems != null)
                    {
                        foreach (SensorViewModel oldItem in e.OldItems)
                        {
                            oldItem.PropertyChanged -= Sensor_PropertyChanged;
                            _sensorSensorCollectionMap.Remove(oldItem);
                        }
                    }

                    break;
                // Wird aufgerufen, wenn ein Element verschoben worden ist; es bleibt in der Kollektion.
                case NotifyCollectionChangedAction.Move:
                    // Moving changes only order, and the fill does not depend on order.
                    break;
                // Wird aufgerufen, wenn ein Element ersetzt worden ist.
                // The old item is released first, so an item replaced by itself stays mapped once.
                case NotifyCollectionChangedAction.Replace:
                    foreach (SensorViewModel oldItem in e.OldItems)
                    {
                        oldItem.PropertyChanged -= Sensor_PropertyChanged;
                        _sensorSensorCollectionMap.Remove(oldItem);
                    }

                    foreach (SensorViewModel newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += Sensor_PropertyChanged;
                        _sensorSensorCollectionMap.Add(newItem, sensors);
                    }

                    break;
                // Wird aufgerufen, wenn die Kollektion geleert worden ist. Reset names no removed
                // items, so every sensor mapped to this collection is released.
                case NotifyCollectionChangedAction.Reset:
                    // ToArray takes a snapshot first, because removing entries while enumerating
                    // the dictionary would throw. The scan covers every mapped sensor of every
                    // collection.
                    foreach (var oldItem in _sensorSensorCollectionMap.Where(entry => entry.Value == sensors).Select(entry => entry.Key).ToArray())
                    {
                        oldItem.PropertyChanged -= Sensor_PropertyChanged;
                        _sensorSensorCollectionMap.Remove(oldItem);
                    }

                    break;
            }


            // Runs for every action, Move included, so the rectangle is repainted after any
            // membership change.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                SetFill(_sensorCollectionRectangleMap[(IEnumerable<SensorViewModel>) sender]));
        }

        /// <summary>
        ///     Eigenschaft eines Sensors wurde geändert.
        /// </summary>
        /// <param name="sender">Objekt, dass das Ereignis ausgelöst hat.</param>
        /// <param name="e">Debuginformationen über die Änderung der Eigenschaft.</param>
        private static void Sensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var sensor = (SensorViewModel) sender;
            // The indexer throws if the sensor has no entry, for example after its collection was
            // replaced.
            var sensorCollection = _sensorSensorCollectionMap[sensor];

            // The repaint is queued rather than run inline, so a burst of property changes leads
            // to several queued SetFill calls.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                SetFill(_sensorCollectionRectangleMap[sensorCollection]));
        }

        /// <summary>
        ///     Färbt das <see cref="Rectangle" /> ein.
        /// </summary>
        /// <param name="rectangle"><see cref="Rectangle" />, dass eingefärbt werden soll.</param>
        private static void SetFill(Rectangle rectangle)
        {
            // Reads the rectangle's current Sensors rather than the collection passed in by the
            // event, so a repaint always reflects the latest assignment.
            var sensorCollection = GetSensors(rectangle);

            try
            {
                var converter = new SensorDataToBrushConverter();
                // Each sensor is converted to a brush from the sensor itself, its Data and
                // HasNextSensorOssdError.
                var brushes = sensorCollection.Select(sensor =>
                    converter.Convert(new object[] {sensor, sensor.Data, sensor.HasNextSensorOssdError})).ToArray();

                // Priority is ERROR, then OSSD_WARNING, then WARNING, then OK. For example,
                // brushes {WARNING, ERROR} give ERROR, while an empty collection or all-OK brushes
                // give OK.
                var color = SensorDataToBrushConverter.OK_BRUSH;
                if (brushes.Contains(SensorDataToBrushConverter.ERROR_BRUSH))
                    color = SensorDataToBrushConverter.ERROR_BRUSH;
                else if (brushes.Contains(SensorDataToBrushConverter.OSSD_WARNING_BRUSH))
                    color = SensorDataToBrushConverter.OSSD_WARNING_BRUSH;
                else if (brushes.Contains(SensorDataToBrushConverter.WARNING_BRUSH))
                    color = SensorDataToBrushConverter.WARNING_BRUSH;

                rectangle.Fill = color;
            }
            catch (Exception ex)
            {
                // Any failure is logged and the previous fill stays. This includes a null Sensors,
                // which makes Select throw.
                rectangle.Log(ex, LogLevel.Error, nameof(SetFill));
            }
        }
    }
}
