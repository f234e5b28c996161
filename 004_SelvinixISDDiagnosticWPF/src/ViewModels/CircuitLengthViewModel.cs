using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// One row of the configuration window: the number of sensors configured for a circuit.
    /// </summary>
    internal class CircuitLengthViewModel : BaseViewModel
    {
        private int _circuitID;
        private byte _length;

        /// <summary>
        /// Gets or sets the zero-based circuit number.
        /// </summary>
        public int CircuitID
        {
            get { return _circuitID; }
            set { SetProperty(ref _circuitID, value); }
        }

        /// <summary>
        /// Gets or sets the number of sensors of the circuit.
        /// </summary>
        public byte Length
        {
            get { return _length; }
            set { SetProperty(ref _length, value); }
        }
    }
}
