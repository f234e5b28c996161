/*
 * Base for view models with a title and a busy flag, readable by anyone but settable only from
 * derived classes through SetProperty.
 */
namespace Selvinix.Utilities
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string _title = string.Empty;
        private bool _isBusy;

        /// <summary>
        /// Der Titel.
        /// </summary>
        public string Title
        {
            get { return _title; }
            protected set { SetProperty(ref _title, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            protected set { SetProperty(ref _isBusy, value); }
        }
    }
}
