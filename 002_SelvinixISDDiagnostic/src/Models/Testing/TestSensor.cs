/*
 * A Sensor subclass that sets its name and position to numbered test strings, commits them in the
 * constructor, and never talks to the device in refresh or commit.
 */
using System;
using Selvinix.ISD.Diagnostic.Services;

namespace Selvinix.ISD.Diagnostic.Models.Testing
{
    public class TestSensor : Sensor
    {
        /// <summary>
        /// Unlike TestCircuit, the id is not range-checked here. Id 0 gives "Test-Sensor 1".
        /// </summary>
        public TestSensor(byte id, Circuit circuit, ICommunicationService communicationService) : base(id, circuit, communicationService)
        {
            Name = string.Format("Test-Sensor {0}", id + 1);

            Position = string.Format("Test-Position {0}", id + 1);

            CommitAsync(null).Wait();
        }

        protected override System.Threading.Tasks.Task RefreshAsyncInternal(IProgress<double> progress)
        {
            progress?.Report(1);

            return System.Threading.Tasks.Task.FromResult(0);
        }

        protected override System.Threading.Tasks.Task CommitAsyncInternal(IProgress<double> progress)
        {
            // Commits by calling ApplyChanges on the name and position fields, then reports
            // progress 1.
            _name.ApplyChanges();

            _position.ApplyChanges();

            progress?.Report(1);

            return System.Threading.Tasks.Task.FromResult(0);
        }
    }
}
