using System.Collections.Generic;
using System.Text;
using System.Windows.Media;

using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// Provides a view model for <see cref="ScrServiceData"/>.
    /// </summary>
    class ScrServiceDataViewModel : BaseViewModel
    {
        // ----- Fields -----

        ScrServiceData _scrServiceData;

        // ----- Constructor -----

        public ScrServiceDataViewModel(ScrServiceData scrServiceData)
        {
            ScrServiceData = scrServiceData;
        }

        // ----- Properties -----

        /// <summary>
        /// Gets or sets the underlying service data.
        /// </summary>
        public ScrServiceData ScrServiceData
        {
            get => _scrServiceData;
            set
            {
                // Every property below reads from this value, so each of them must be notified
                // when it changes. A new derived property has to be added to this list.
                if (EqualityComparer<ScrServiceData>.Default.Equals(_scrServiceData, value))
                    return;
                _scrServiceData = value;
                OnPropertyChanged(nameof(SupplyVoltageErrorCount));
                OnPropertyChanged(nameof(ScrIntErrorCount));
                OnPropertyChanged(nameof(ShowScrIntErrorCount));
                OnPropertyChanged(nameof(Ta));
                OnPropertyChanged(nameof(T0));
                OnPropertyChanged(nameof(Tu));
                OnPropertyChanged(nameof(ProductNumber));
                OnPropertyChanged(nameof(OriginalVersion));
                OnPropertyChanged(nameof(ErrorCodeA));
                OnPropertyChanged(nameof(ErrorCodeB));
                OnPropertyChanged(nameof(Voltage));
                OnPropertyChanged(nameof(Temperature));
                OnPropertyChanged(nameof(InputState1));
                OnPropertyChanged(nameof(InputState2));
                OnPropertyChanged(nameof(OutputState));
                OnPropertyChanged(nameof(IsExternalFeedbackCircuitStateLedOn));
                OnPropertyChanged(nameof(ExternalFeedbackCircuitStateLedColor));
                OnPropertyChanged(nameof(SafeStateWithoutReturn));
                OnPropertyChanged(nameof(IsAwaitingResetLedOn));
                OnPropertyChanged(nameof(AwaitingResetLedColor));
                OnPropertyChanged(nameof(InputErrorAcknowledgementNecessary));
                OnPropertyChanged(nameof(FeedbackCircuitState));
                OnPropertyChanged(nameof(ExternalFeedbackCircuitState));
                OnPropertyChanged(nameof(AwaitingReset));
                OnPropertyChanged(nameof(AutomaticReset));
                OnPropertyChanged(nameof(HasExternalCircuit));
                OnPropertyChanged(nameof(UbOk));
                OnPropertyChanged(nameof(UbWarning));
                OnPropertyChanged(nameof(ScrServiceData));
            }
        }

        public byte SupplyVoltageErrorCount => ScrServiceData.SupplyVoltageErrorCount;

        /// <summary>
        /// <para>Gets the number of internal ISD device errors.</para>
        /// <para>0 - 30 is a valid error counter state.</para>
        /// <para>31 = ignore.</para>
        /// <para>32 = overflow.</para>
        /// <para>33 = unknown.</para>
        /// </summary>
        public byte ScrIntErrorCount => ScrServiceData.ScrIntErrorCount;

        /// <summary>
        /// Only 0 to 30 are real counts. The values 31, 32 and 33 are markers (ignore, overflow,
        /// unknown), so the count is hidden for them.
        /// </summary>
        public bool ShowScrIntErrorCount => ScrIntErrorCount < 31;

        /// <summary>
        /// Gets the number of cycles of the safety outputs [switching frequency * 10].
        /// </summary>
        public ushort Ta => (ushort)(ScrServiceData.Ta * 10);

        /// <summary>
        /// Gets the time of the last external switch off, error code or interruption of the Monitoring Device [switching frequency * 10].
        /// </summary>
        public ushort T0 => (ushort)(ScrServiceData.T0 * 10);

        /// <summary>
        /// Gets the current counter of cycles of the safety relay (position chain 1 and 2 jointly for SRM module and
        /// external evaluation circuit [switching frequency * 10].
        /// </summary>
        public ushort Tu => (ushort)(ScrServiceData.Tu * 10);

        /// <summary>
        /// Gets the product number.
        /// </summary>
        public string ProductNumber => Encoding.ASCII.GetString(ScrServiceData.ProductNumber);

        /// <summary>
        /// Gets the firmware version of the SRM module.
        /// </summary>
        public string OriginalVersion => Encoding.ASCII.GetString(ScrServiceData.OriginalVersion);

        /// <summary>
        /// Gets the supply voltage error code.
        /// </summary>
        public ushort ErrorCodeA => ScrServiceData.ErrorCodeA;

        /// <summary>
        /// Gets the internal error code of the digital input.
        /// </summary>
        public ushort ErrorCodeB => ScrServiceData.ErrorCodeB;

        /// <summary>
        /// Gets the voltage at the USB port.
        /// </summary>
        public float Voltage => ScrServiceData.Voltage;

        /// <summary>
        /// Gets the temperature at the USB port.
        /// </summary>
        public float Temperature => ScrServiceData.Temperature;

        /// <summary>
        /// Gets the digital signal at input 1 is low (0x0080).
        /// </summary>
        public bool InputState1 => (ScrServiceData.ScrStatus & 0x0080) != 0;

        /// <summary>
        /// Gets the digital signal at input 2 is low (0x0040).
        /// </summary>
        public bool InputState2 => (ScrServiceData.ScrStatus & 0x0040) != 0;

        /// <summary>
        /// Gets the safety outputs state.
        /// </summary>
        public bool OutputState => (ScrServiceData.ScrStatus & 0x0020) != 0;

        /// <summary>
        /// The status word holds one flag per bit. The properties below each test a single bit, and
        /// FeedbackCircuitState tests two.
        /// </summary>
        public bool SafeStateWithoutReturn => (ScrServiceData.ScrStatus & 0x0010) != 0;

        public bool InputErrorAcknowledgementNecessary => (ScrServiceData.ScrStatus & 0x0008) != 0;

        /// <summary>
        /// FeedbackCircuitState is true only when both 0x8000 and 0x4000 are set. Either bit alone
        /// gives false.
        /// </summary>
        public bool FeedbackCircuitState => ((ScrServiceData.ScrStatus & 0x8000) != 0)
            && ((ScrServiceData.ScrStatus & 0x4000) != 0);

        /// <summary>
        /// The LED is lit when the external circuit is present, unless the external state bit is
        /// clear while the output bit is set. For example, state 0 with output 0 is lit, and state
        /// 0 with output 1 is dark.
        /// </summary>
        public bool IsExternalFeedbackCircuitStateLedOn => HasExternalCircuit && (ExternalFeedbackCircuitState || ExternalFeedbackCircuitState == OutputState);

        public bool ExternalFeedbackCircuitState => (ScrServiceData.ScrStatus & 0x2000) != 0;

        /// <summary>
        /// The LED is red when the external state equals the output state, and lime green when the
        /// two differ.
        /// </summary>
        public Color ExternalFeedbackCircuitStateLedColor => ExternalFeedbackCircuitState == OutputState ? Colors.Red : Colors.LimeGreen;

        public bool AwaitingReset => (ScrServiceData.ScrStatus & 0x1000) != 0;

        /// <summary>
        /// The LED is lit by either flag. The color below shows which one: red for
        /// SafeStateWithoutReturn, which wins when both are set, and yellow for AwaitingReset
        /// alone.
        /// </summary>
        public bool IsAwaitingResetLedOn => AwaitingReset || SafeStateWithoutReturn;

        public Color AwaitingResetLedColor => !SafeStateWithoutReturn ? Colors.Yellow : Colors.Red;

        public bool AutomaticReset => (ScrServiceData.ScrStatus & 0x0800) != 0;

        /// <summary>
        /// Gets a value determining whether the feedback circuit is active.
        /// </summary>
        public bool HasExternalCircuit => (ScrServiceData.ScrStatus & 0x0400) != 0;

        public bool UbOk => (ScrServiceData.ScrStatus & 0x0200) != 0;

        public bool UbWarning => (ScrServiceData.ScrStatus & 0x0100) != 0;
    }
}
