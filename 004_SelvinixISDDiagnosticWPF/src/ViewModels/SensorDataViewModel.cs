/*
 * Wraps one SensorData package and turns its packed bit fields and flag sets into separate
 * properties for binding. Device, BBCount and QCount are cut from one shared field, the company
 * byte is split into two nibbles, and the features byte yields both capability flags and the
 * remaining teach count. Distance is rescaled and clamped to 0..1, and several properties,
 * including the two indicator colors, combine multiple flags into one state.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;
using LiveCharts;
using LiveCharts.Wpf;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// Represents a single sensor data package that is delivered from the SDI master.
    /// </summary>
    class SensorDataViewModel : BaseViewModel
    {
        private readonly SensorData _data;

        public SensorDataViewModel(SensorData data)
        {
            _data = data;
        }

        /// <summary>
        /// Device is the low five bits (0..31) of the shared packed field; BBCount uses bits 5–10
        /// and QCount bits 11–15 of the same field.
        /// </summary>
        public Device Device => (Device)(_data.DeviceIDAndBBCountAndQCount & 0b00011111);

        public ushort ExpectedRFID
        {
            get { return _data.ExpectedRFID; }
        }

        public ushort ReceivedRFID
        {
            get { return _data.ReceivedRFID; }
        }

        /// <summary>
        /// False whenever no trigger is detected; a sensor without high coding capability counts as
        /// matching without comparing the RFIDs.
        /// </summary>
        public bool DoRFIDsMatch => IsTriggerDetected && (HasHighCoding == false || ReceivedRFID == ExpectedRFID);

        public float SupplyVoltage
        {
            get { return _data.SupplyVoltage; }
        }

        public float Temperature
        {
            get { return _data.Temperature; }
        }

        public float Distance
        {
            get
            {
                // The raw value is offset by 34 and divided by 100 before Map rescales it with the
                // given bounds; for example, a raw 42 becomes 0.08 before mapping.
                var value = (((_data.Distance - 34) / 100.0f).Map(0.08f, 0.4f, 0, 0.8f));

                // Near the edge of the range the bar is pinned at 0.95, whatever the measured
                // value is.
                if (IsTriggerNearEdgeOfDetectionRange)
                    return 0.95f;

                // The mapped value is clamped into 0..1, so out-of-range readings show as empty or
                // full.
                if (value > 1)
                    return 1;
                else if (value < 0)
                    return 0;
                return value;
            }
        }

        public byte VuCount
        {
            // The top bit is dropped, so VuCount ranges 0..127.
            get { return (byte)(_data.VuCount & 0b01111111); }
        }

        public byte QCount
        {
            get { return (byte)((_data.DeviceIDAndBBCountAndQCount >> 11) & 0b00011111); }
        }

        public bool ShowQCount
        {
            // 31, the largest five-bit value, hides the count.
            get { return QCount < 31; }
        }

        public byte BBCount
        {
            // Six bits, so BBCount ranges 0..63.
            get { return (byte)((_data.DeviceIDAndBBCountAndQCount >> 5) & 0b00111111); }
        }

        /// <summary>
        /// The count sits above the low four bits of the features value; for example, 0xD0 gives
        /// 13.
        /// </summary>
        public byte RemainingTeachesCount => (byte)((int)_data.FeaturesAndRemainingTeachesCount >> 4);

        /// <summary>
        /// High nibble is the received company and low nibble the saved one; for example, 0x35
        /// gives 3 and 5, so DoCompaniesMatch is false.
        /// </summary>
        public byte ReceivedCompany => (byte)(_data.Company >> 4);

        public byte SavedCompany => (byte)(_data.Company & 0b00001111);

        public bool DoCompaniesMatch => ReceivedCompany == SavedCompany;

        public bool IsInput1Triggered => _data.DiagnosticData.HasFlag(DiagnosticFlags.InputState1);

        public bool IsInput2Triggered => _data.DiagnosticData.HasFlag(DiagnosticFlags.InputState2);

        public bool IsOutput1Triggered => _data.DiagnosticData.HasFlag(DiagnosticFlags.OutputState1);

        public bool IsOutput2Triggered => _data.DiagnosticData.HasFlag(DiagnosticFlags.OutputState2);

        public bool IsTriggerDetected => _data.DiagnosticData.HasFlag(DiagnosticFlags.TriggerDetected);

        public bool IsTriggerNearEdgeOfDetectionRange => _data.DiagnosticData.HasFlag(DiagnosticFlags.TriggerNearEdgeOfDetectionRange);

        /// <summary>
        /// True only for this exact combination: a trigger is detected and not wrong, it is near
        /// the edge, both inputs are on and both outputs are off.
        /// </summary>
        public bool IsTriggerNotWithinSwitchOnRange => IsTriggerDetected && HasWrongTrigger == false && IsTriggerNearEdgeOfDetectionRange && IsInput1Triggered && IsInput2Triggered && IsOutput1Triggered == false && IsOutput2Triggered == false;

        public bool HasWrongTrigger => _data.DiagnosticData.HasFlag(DiagnosticFlags.WrongTrigger);

        public bool IsLocalStart => _data.DiagnosticData.HasFlag(DiagnosticFlags.LocalStart);

        public bool IsRestartAfterResetNecessary => _data.DiagnosticData.HasFlag(DiagnosticFlags.RestartAfterReset);

        public bool IsOperatingVoltage24V => _data.DiagnosticData.HasFlag(DiagnosticFlags.OperatingVoltage24V);

        public bool IsTriggerTeached => _data.DiagnosticData.HasFlag(DiagnosticFlags.TriggerTeached);

        public bool HasStartButton => _data.FeaturesAndRemainingTeachesCount.HasFlag(Capabilities.HasStartButton);

        public bool HasCrossOverDetection => _data.FeaturesAndRemainingTeachesCount.HasFlag(Capabilities.HasCrossOverDetection);

        public bool IsDaisyChainable => _data.FeaturesAndRemainingTeachesCount.HasFlag(Capabilities.IsDaisyChainable);

        public bool HasHighCoding => _data.FeaturesAndRemainingTeachesCount.HasFlag(Capabilities.HasHighCodingCapability);

        public bool HasOSSDDiagnosisError => _data.DiagnosticData.HasFlag(DiagnosticFlags.OssdDiagnosisError);

        public bool IsSupplyVoltageOutOfRange => _data.DiagnosticData.HasFlag(DiagnosticFlags.SupplyVoltageOutOfRangeWarning);

        public bool IsCrossOverDetected => _data.DiagnosticData.HasFlag(DiagnosticFlags.CrossOverDetected);

        public bool HasTurnOffConditionOfSafetyInputsBeenViolated => _data.DiagnosticData.HasFlag(DiagnosticFlags.SafetyInputsError);

        public bool IsSensorGone => _data.DiagnosticData.HasFlag(DiagnosticFlags.SensorGone);

        /// <summary>
        /// Normally the trigger indicator is green and the edge indicator yellow; in the
        /// not-within-switch-on-range state they step up to yellow and red.
        /// </summary>
        public Color IsTriggerDetectedColor => IsTriggerNotWithinSwitchOnRange == false ? Colors.LimeGreen : Colors.Yellow;

        public Color IsTriggerNearEdgeOfDetectionRangeColor => IsTriggerNotWithinSwitchOnRange == false ? Colors.Yellow : Colors.Red;

        /// <summary>
        /// Counts above 12 are shown as an infinity icon instead of a number.
        /// </summary>
        public bool IsInfiniteTeachesIconVisible => RemainingTeachesCount > 12;
    }
}
