/*
 * Abstract base for models kept in step with a process controller through an
 * ICommunicationService. The public CommitAsync, RefreshAsync and RevertAsync wrap the derived
 * class's internal operations with busy tracking and logging, and the first two also report
 * progress. Each wrapper increments a shared task counter before its work and decrements it in a
 * finally block, so IsBusy is true while any operation is running, even if that operation throws.
 * Derived classes implement the three internal operations and Update, which applies incoming data
 * of type T. Only derived classes can set IsDirty.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Models
{
	/// <summary>
	/// The base class for a model that communicates with a SR2 process controller.
	/// </summary>
	/// <typeparam name="T">The type of data used to update this model (e.g. the packet type).</typeparam>
	/// <seealso cref="Utilities.ObservableObject" />
	public abstract class BaseModel<T> : Utilities.ObservableObject
	{
		/// <summary>
		/// Number of operations currently in progress. It is changed only through Interlocked, so
		/// overlapping calls from different threads count correctly.
		/// </summary>
		private int _taskCount;
		private bool _isDirty;
		private bool _isBusy;

	    public BaseModel(ICommunicationService communicationService, bool refreshOnStart = false)
	    {
	        CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));

	        if (refreshOnStart)
	        {
	            // Not awaited: the constructor returns at once and the refresh runs on the thread
	            // pool.
	            Task.Run(async () => await RefreshAsync());
	        }
	    }

        /// <summary>
        /// Indicates if the model has unsaved changes (i.e. Is Dirty).
        /// </summary>
        public bool IsDirty
		{
			get
			{
				return _isDirty;
			}

			protected set
			{
				if (_isDirty == value)
				{
					return;
				}

				SetProperty(ref _isDirty, value);
				OnPropertyChanged(nameof(IsDirty));
			}
		}

		/// <summary>
		/// Indicates if the model is busy processes something (e.g. <see cref="CommitAsync(IProgress{double})"/> or <see cref="RefreshAsync(IProgress{double})"/>).
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}

			private set
			{
				if (_isBusy == value)
				{
					return;
				}

				SetProperty(ref _isBusy, value);
				OnPropertyChanged(nameof(IsBusy));
			}
		}

		protected ICommunicationService CommunicationService
		{
			get;
		}

		protected void BeginTask()
		{
			var taskCount = Interlocked.Increment(ref _taskCount);
			// Example: two overlapping refreshes raise the count to 1 and then 2. When the first
			// ends the count drops to 1 and IsBusy stays true until the second ends at 0.
			IsBusy = taskCount > 0;
		}

		protected void EndTask()
		{
			var taskCount = Interlocked.Decrement(ref _taskCount);
			IsBusy = taskCount > 0;
		}


        public async Task CommitAsync(IProgress<double> progress = null)
        {
            BeginTask();
            progress?.Report(0);

            this.Log(LogLevel.Info, $"Übernehme Änderungen", nameof(CommitAsync));

            try
            {
                // Because of ConfigureAwait(false), the final progress report and EndTask, and
                // with them the IsBusy change notification, may run on a thread-pool thread.
                // Progress 1 is reported only when the internal commit succeeds.
                await CommitAsyncInternal(progress).ConfigureAwait(false);
                progress?.Report(1);
            }
            finally
            {
                EndTask();
            }
        }

        public async Task RefreshAsync(IProgress<double> progress = null)
        {
            BeginTask();
            progress?.Report(0);

            this.Log(LogLevel.Info, $"Aktualisiere ({this})", nameof(RefreshAsync));

            try
            {
                await RefreshAsyncInternal(progress).ConfigureAwait(false);
                progress?.Report(1);
            }
            finally
            {
                EndTask();
            }
        }

        public async Task RevertAsync()
        {
            BeginTask();
            this.Log(LogLevel.Info, $"Verwerfe Änderungen", nameof(RevertAsync));

            try
            {
                await RevertAsyncInternal().ConfigureAwait(false);
            }
            finally
            {
                EndTask();
            }
        }

        public abstract void Update(T data);

		protected abstract Task CommitAsyncInternal(IProgress<double> progress);

		protected abstract Task RefreshAsyncInternal(IProgress<double> progress);

		protected abstract Task RevertAsyncInternal();
	}
}
