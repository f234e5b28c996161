namespace Selvinix.Utilities
{
    /// <summary>
    /// View-Model über einem Modellobjekt; BeginTask und EndTask zählen laufende Arbeiten für IsBusy.
    /// </summary>
    /// <typeparam name="TModel">Der Typ des Modellobjekts.</typeparam>
    /// <typeparam name="TData">Der Datentyp des Modells.</typeparam>
    public class BaseViewModel<TModel, TData> : BaseViewModel
    {
        private readonly object _taskLock = new object();
        private int _taskCount;

        public BaseViewModel(TModel model)
        {
            ModelObject = model;
        }

        public TModel ModelObject { get; }

        protected void BeginTask()
        {
            lock (_taskLock)
                _taskCount++;
            IsBusy = true;
        }

        protected void EndTask()
        {
            bool isBusy;
            lock (_taskLock)
            {
                if (_taskCount > 0)
                    _taskCount--;
                isBusy = _taskCount > 0;
            }
            IsBusy = isBusy;
        }
    }
}
