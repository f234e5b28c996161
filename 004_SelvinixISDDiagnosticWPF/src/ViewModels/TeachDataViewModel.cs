/*
 * Wraps one TeachData record, decoding its circuit and sensor numbers and its timestamp; Index is
 * renumbered by TeachDataWindowViewModel after each read.
 */
using System;
using System.Linq;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    class TeachDataViewModel : BaseViewModel
    {
        private int _index;

        public TeachDataViewModel(TeachData model)
        {
            ModelObject = model;
            // A zero byte is prepended to the stored timestamp bytes before TimeStamp converts
            // them to a DateTime.
            Timestamp = (DateTime)new TimeStamp { Bytes = new byte[] { 0 }.Concat(model.TimestampBytes).ToArray() };
        }

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                    return;

                _index = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The circuit number is the bits above the low five and the sensor number is the low five
        /// bits; for example, 0x43 gives circuit 2 and sensor 3.
        /// </summary>
        public byte CircuitNumber => (byte)(ModelObject.CircuitAndSensorNumber >> 5);

        public byte SensorNumber => (byte)(ModelObject.CircuitAndSensorNumber & 0b00011111);

        public DateTime Timestamp { get; }

        protected TeachData ModelObject { get; }
    }
}
