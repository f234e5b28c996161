// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): a point in time with a value.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A chart point at a time; the chart uses <see cref="System.DateTime.Ticks"/> as its X.
    /// </summary>
    public class DateTimePoint : INotifyPropertyChanged
    {
        private DateTime _dateTime;
        private double _value;

        public DateTimePoint()
        {
        }

        public DateTimePoint(DateTime dateTime, double value)
        {
            _dateTime = dateTime;
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; OnPropertyChanged(); }
        }

        public double Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
