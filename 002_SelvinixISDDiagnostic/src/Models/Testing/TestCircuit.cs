/*
 * A Circuit subclass whose refresh and commit overrides never call the communication service. The
 * constructor fills four text fields with German test strings numbered id + 1, then commits and
 * waits so the values are applied at once.
 */
using System;
using Selvinix.ISD.Diagnostic.Services;

namespace Selvinix.ISD.Diagnostic.Models.Testing
{
    public class TestCircuit : Circuit
    {
        public TestCircuit(byte id, ICommunicationService communicationService) : this(id, communicationService, true)
        {
        }

        protected TestCircuit(byte id, ICommunicationService communicationService, bool refreshOnStart) : base(id, communicationService, refreshOnStart)
        {
            // This runs after the base constructor has already run with the id. Ids from
            // Bounds.MaximumCircuitCount upward throw.
            if (id >= Bounds.MaximumCircuitCount)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            // For id 0 this gives "Test-Diagnosekreis 1".
            Name = string.Format("Test-Diagnosekreis {0}", id + 1);

            Info = string.Format("Test-Info {0}", id + 1);

            MachineName = string.Format("Test-Maschine {0}", id + 1);

            MachinePosition = string.Format("Test-Position {0}", id + 1);

            // Blocks on the commit. CommitAsyncInternal below returns an already completed task.
            CommitAsync(null).Wait();
        }

        /// <summary>
        /// Reads nothing. It reports full progress (1) and returns a completed task.
        /// </summary>
        protected override System.Threading.Tasks.Task RefreshAsyncInternal(IProgress<double> progress)
        {
            progress?.Report(1);

            return System.Threading.Tasks.Task.FromResult(0);
        }

        protected override System.Threading.Tasks.Task CommitAsyncInternal(IProgress<double> progress)
        {
            // Calls ApplyChanges on each of the four backing fields directly, without sending any
            // write request.
            _name.ApplyChanges();

            _info.ApplyChanges();

            _machineName.ApplyChanges();

            _machinePosition.ApplyChanges();

            progress?.Report(1);

            return System.Threading.Tasks.Task.FromResult(0);
        }
    }
}
