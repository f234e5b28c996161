/*
 * Collects trace output into a capped list of lines for a debug window, starting with a line that
 * reports the installed .NET version. If an EventFiringTraceListener is registered, each non-blank
 * line it writes is added on the UI thread, and the oldest lines are dropped beyond 500. The title
 * is re-translated whenever the translation dictionary changes. Closing the view clears HasView,
 * raises Closed and then disposes, which ends the trace subscription and removes the dictionary
 * handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.WPF.Helpers;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class DebugWindowViewModel :
        BaseViewModel,
        ICanCloseViews,
        ICanBeFocussed,
        IKnowIfIHaveAView,
        IWantToBeNotifiedWhenMyViewHasBeenLoaded,
        IWantToBeNotifiedWhenMyViewHasBeenClosed,
        IDisposable
    {
        #region fields

        private bool _disposed;
        private readonly IDisposable _logSubscription;
        /// <summary>
        /// The handler is kept so Dispose can remove the same delegate; a new lambda there would
        /// not match the subscribed one.
        /// </summary>
        private readonly EventHandler _dictionaryChangedHandler;

        private readonly ObservableCollection<string> _lines = new ObservableCollection<string>();

        #endregion


        #region constructors

        public DebugWindowViewModel()
        {
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.DebugViewModel.Title");

            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) => Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.DebugViewModel.Title");

            _lines.Add($"Installierte .NET-Version: {DotNetVersionHelper.GetVersion45Plus()}");
            // The read-only wrapper lets the view observe _lines while only this class changes it.
            Lines = new ReadOnlyObservableCollection<string>(_lines);


            CopyLogToClipboardCommand = new RelayCommand(p => Clipboard.SetText(string.Join(Environment.NewLine, Lines.ToArray())),
                p => Lines.Count > 0);

            ClearLogCommand = new RelayCommand(p =>  _lines.Clear(), p => Lines.Count > 0);

            // Only the first matching listener is used; with none, nothing is subscribed,
            // _logSubscription stays null and Lines holds only the version line.
            var traceListener = Trace.Listeners.OfType<EventFiringTraceListener>().FirstOrDefault();
            if (traceListener != null) {
                _logSubscription = Observable.FromEventPattern<EventHandler<string>, string>(
                        h => traceListener.Written += h,
                        h => traceListener.Written -= h)
                    .Select(x => x.EventArgs)
                    .Where(line => !string.IsNullOrWhiteSpace(line))
                    .Subscribe(
                        async line => {
                            try {
                                // Lines are added on the UI thread because the collection is bound
                                // to the view; a cancelled dispatch silently drops that line.
                                await DispatcherHelper.RunAsync(() => {
                                    _lines.Add(line);

                                    // Adding the 501st line removes the oldest one, so the newest
                                    // 500 are kept.
                                    while (_lines.Count > 500)
                                        _lines.RemoveAt(0);
                                });
                            }
                            catch (TaskCanceledException) { }
                        }
                        );
            }
        }

        #endregion


        #region interfaces

        void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed()
        {
            HasView = false;
            Closed?.Invoke(this, EventArgs.Empty);

            // HasView is cleared and Closed raised before disposing, so listeners still see a live
            // object.
            Dispose();
        }

        void IWantToBeNotifiedWhenMyViewHasBeenLoaded.ViewLoaded() => HasView = true;

        #endregion


        #region methods

        public void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

        public void Focus() => FocusRequested?.Invoke(this, EventArgs.Empty);


        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!_disposed) {
                if (disposing) {
                    _logSubscription?.Dispose();
                    Tx.DictionaryChanged -= _dictionaryChangedHandler;
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Only this public method calls Dispose(bool), always with true, so the unsubscribe branch
        /// is the one that runs.
        /// </summary>
        public void Dispose() => Dispose(true);

        #endregion


        #region events

        public event EventHandler Closed;

        public event EventHandler CloseRequested;

        public event EventHandler FocusRequested;

        #endregion


        #region properties

        public ReadOnlyObservableCollection<string> Lines { get; }

        private bool _hasView;
        public bool HasView {
            get => _hasView;
            private set {
                if (_hasView == value) return;

                _hasView = value;
                OnPropertyChanged(nameof(HasView));
            }
        }


        public ICommand CopyLogToClipboardCommand { get; }

        public ICommand ClearLogCommand { get; }

        #endregion
    }
}
