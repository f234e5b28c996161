using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;

namespace Selvinix.ISD.Diagnostic.WPF.Converters
{
    /// <summary>
    /// Gives the brush for a sensor's state from { <see cref="SensorViewModel"/>,
    /// <see cref="SensorDataViewModel"/>, bool HasNextSensorOssdError }. The result is always one
    /// of the static brushes, so callers may compare it by reference. Priority: error, OSSD warning,
    /// warning, OK.
    /// </summary>
    public class SensorDataToBrushConverter : IMultiValueConverter
    {
        public static readonly Brush OK_BRUSH = CreateFrozenBrush(Colors.LimeGreen);
        public static readonly Brush WARNING_BRUSH = CreateFrozenBrush(Colors.Yellow);
        public static readonly Brush OSSD_WARNING_BRUSH = CreateFrozenBrush(Colors.Orange);
        public static readonly Brush ERROR_BRUSH = CreateFrozenBrush(Colors.Red);

        /// <summary>
        /// Converts { sensor, sensor data, next sensor's OSSD error } into one of the static brushes.
        /// A sensor that could not be loaded is an error; one that is not loaded yet is OK, because
        /// its data means nothing yet.
        /// </summary>
        public object Convert(object[] values)
        {
            var sensor = values != null && values.Length > 0 ? values[0] as SensorViewModel : null;
            var data = values != null && values.Length > 1 ? values[1] as SensorDataViewModel : null;
            var hasNextSensorOssdError = values != null && values.Length > 2 && values[2] is bool b && b;

            if (sensor != null)
            {
                if (sensor.HasLoadingError)
                    return ERROR_BRUSH;

                if (!sensor.IsLoaded)
                    return OK_BRUSH;
            }

            if (data != null && (data.IsSensorGone
                                 || data.HasOSSDDiagnosisError
                                 || data.IsCrossOverDetected
                                 || data.HasTurnOffConditionOfSafetyInputsBeenViolated))
                return ERROR_BRUSH;

            if (hasNextSensorOssdError)
                return OSSD_WARNING_BRUSH;

            if (data != null && (data.IsSupplyVoltageOutOfRange
                                 || data.IsTriggerNearEdgeOfDetectionRange
                                 || data.HasWrongTrigger))
                return WARNING_BRUSH;

            return OK_BRUSH;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
