// Stand-in for the LiveCharts 0.9 chart library (not served by the package registry): a point with X and Y.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A chart point that reports changes of X and Y.
    /// </summary>
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double X
        {
            get { return _x; }
            set { _x = value; OnPropertyChanged(); }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
