/*
 * Drives the diagnostic library end to end against a SimulatedController. The tests load circuits
 * through CircuitService, then edit, commit, revert, clone, refresh, rename, save and load them,
 * and check both the model state and the writes the device recorded in device.Writes. Each test
 * sets up the device's raw blocks first and then runs a service over them. The helpers at the end
 * build those blocks byte by byte: 27-byte sensor data, the short and long configuration records,
 * and the SCR service data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IsdDevice;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Models.SavedState;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.ISD.Diagnostic.WPF.Helpers;
using Selvinix.Utilities.Attributes;
using Unclassified.TxLib;
using Xunit;
using Circuit = Selvinix.ISD.Diagnostic.Models.Circuit;
using Sensor = Selvinix.ISD.Diagnostic.Models.Sensor;

namespace Selvinix.ISD.Diagnostic.Tests
{
    /// <summary>
    /// The library's jobs through its own classes, on the controller stand-in.
    /// </summary>
    [Collection("Tx")]
    public class LibraryTests
    {
        /// <summary>
        /// Written text bytes are decoded with the code page from Parameters.CodePage, so texts
        /// with umlauts such as "Fräse" can be compared as strings.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(Parameters.CodePage);

        [Fact]
        public async Task CircuitsAreLoadedWithTheirTextsAndSensors()
        {
            var device = new SimulatedController();
            // Circuit 2 gets all four texts and two sensors. Circuit 4 gets sensors only, to show
            // that a circuit loads without texts.
            device.SetCircuitTexts(2, "Presse", "Linke Seite, hinter der Tür", "P-200", "Halle 3");
            device.AddSensor(2, "Tür vorne", "oben", Data());
            device.AddSensor(2, "Tür hinten", "unten", Data(DiagnosticFlags.TriggerDetected));
            // Sensor index 1 of circuit 2 gets 17 openings, which the test reads back as
            // second.Openings.
            device.SetDoorCount(2, 1, 17);
            device.AddSensor(4, "Klappe", "", Data(DiagnosticFlags.TriggerDetected));
            device.AddSensor(4, "Deckel", "", Data(DiagnosticFlags.OssdDiagnosisError));

            // Progress<T> runs its handler asynchronously when there is no synchronization
            // context, so reports are queued thread-safely.
            var reports = new ConcurrentQueue<double>();
            var result = await new CircuitService(device).GetCircuitsAsync(new Progress<double>(reports.Enqueue));
            // Gives the posted progress callbacks time to run before the reports are checked.
            await Task.Delay(500);

            Assert.All(reports, report => Assert.InRange(report, 0, 1));
            Assert.Equal(1, reports.Max());
            Assert.Null(result.Exception);
            // Only the circuits that were given sensors come back, in ID order: 2 and then 4.
            Assert.Equal(new byte[] { 2, 4 }, result.Circuits.Select(c => c.ID));
            var circuit = result.Circuits.First();
            Assert.Equal(("Presse", "Linke Seite, hinter der Tür", "P-200", "Halle 3"), (circuit.Name, circuit.Info, circuit.MachineName, circuit.MachinePosition));
            Assert.Equal(new[] { ("Tür vorne", "oben"), ("Tür hinten", "unten") }, circuit.Sensors.Select(s => (s.Name, s.Position)));
            var second = circuit.Sensors[1];
            Assert.True(second.IsLoaded);
            Assert.Equal(17u, second.Openings);
            // The second sensor carries TriggerDetected, so it counts as closed. The first has no
            // flags, so it counts as open, which makes IsPreviousSensorOpen true for the second
            // sensor.
            Assert.False(second.IsOpen);
            Assert.True(second.IsPreviousSensorOpen);
            // The first sensor in a circuit has no predecessor, so the flag stays false.
            Assert.False(circuit.Sensors[0].IsPreviousSensorOpen);
            // In circuit 2 the next sensor has only TriggerDetected, which gives false. In circuit
            // 4 the next sensor ("Deckel") has OssdDiagnosisError, which gives true.
            Assert.Equal((false, true), (circuit.Sensors[0].HasNextSensorOssdError, result.Circuits.Last().Sensors[0].HasNextSensorOssdError));
            // Freshly loaded models start clean.
            Assert.False(circuit.IsDirty || circuit.Sensors.Any(s => s.IsDirty));
        }

        [Fact]
        public async Task DifferingLengthBlocksAreReportedAndCountsPastTheBoundsThrow()
        {
            var device = new SimulatedController();
            device.AddSensor(0, "A", "", Data());
            device.AddSensor(0, "B", "", Data());
            // The two length values for circuit 0 are made to disagree, 2 against 1. Loading still
            // returns both sensors and reports the mismatch in result.Exception instead of
            // throwing.
            device.SetCircuitLength(0, 2, 1);

            var result = await new CircuitService(device).GetCircuitsAsync(null);

            Assert.Equal(2, Assert.Single(result.Circuits).Sensors.Count);
            var mismatch = Assert.IsType<SensorCountMismatchException>(Assert.Single(Assert.IsType<AggregateException>(result.Exception).InnerExceptions));
            Assert.Equal((0, 2, 1), (mismatch.CircuitID, mismatch.ExpectedSensorCount, mismatch.ActualSensorCount));

            // A length of 33 is past the bound, so the whole call throws instead of reporting.
            device.SetCircuitLength(1, 33, 33);
            await Assert.ThrowsAsync<Exception>(() => new CircuitService(device).GetCircuitsAsync(null));
        }

        [Fact]
        public async Task CommitWritesOnlyChangedTextsAndLeavesTheModelsClean()
        {
            var device = DeviceWithOneCircuit(1);
            var circuit = await LoadSingleCircuit(device);
            // Sensor index 1 of circuit 1 is the one whose write goes to address 0x21 below.
            var sensor = circuit.Sensors[1];

            circuit.Name = "Fräse";
            circuit.MachinePosition = "Halle 2";
            sensor.Position = "links";
            Assert.True(circuit.IsDirty && sensor.IsDirty);
            await circuit.CommitAsync();
            await sensor.CommitAsync();

            Assert.False(circuit.IsDirty || sensor.IsDirty);
            // Only the three changed texts are written, in commit order. The unchanged Info and
            // MachineName produce no write.
            Assert.Equal(
                new[] { (RequestCommand.WriteCircuitName, 0x20, "Fräse"), (RequestCommand.WriteMachinePosition, 0x20, "Halle 2"), (RequestCommand.WriteSensorPosition, 0x21, "links") },
                device.Writes.Select(w => (w.Command, (int)w.Address, Latin1.GetString(w.Data))));
            // Reading the device again shows that the committed texts stayed and the untouched
            // ones ("Info", "Maschine", "S2") kept their values.
            var reread = await LoadSingleCircuit(device);
            Assert.Equal(("Fräse", "Info", "Maschine", "Halle 2"), (reread.Name, reread.Info, reread.MachineName, reread.MachinePosition));
            Assert.Equal(("S2", "links"), (reread.Sensors[1].Name, reread.Sensors[1].Position));
        }

        [Fact]
        public async Task RevertRestoresTheTextsAndACloneIsIndependentAndClean()
        {
            var device = DeviceWithOneCircuit(0);
            var circuit = await LoadSingleCircuit(device);
            var sensor = circuit.Sensors[0];
            circuit.Name = "Neu";
            circuit.Info = "Neu";
            sensor.Name = "Neu";

            // The clone takes the edited values but starts clean, and it holds new sensor objects.
            var clone = circuit.Clone();
            Assert.False(clone.IsDirty || clone.Sensors[0].IsDirty);
            Assert.Equal(("Neu", "Neu"), (clone.Name, clone.Sensors[0].Name));
            Assert.NotSame(sensor, clone.Sensors[0]);
            clone.Info = "nur im Klon";
            clone.Sensors[0].Position = "nur im Klon";
            // Edits made to the clone do not reach the original circuit or its sensor.
            Assert.Equal(("Neu", "P1"), (circuit.Info, sensor.Position));

            // Reverting brings back the texts as first loaded ("Kreis", "Info", "S1"), and nothing
            // is written to the device.
            await circuit.RevertAsync();
            await sensor.RevertAsync();
            Assert.Equal(("Kreis", "Info", "S1"), (circuit.Name, circuit.Info, sensor.Name));
            Assert.False(circuit.IsDirty || sensor.IsDirty);
            Assert.Empty(device.Writes);
        }

        [Fact]
        public async Task SensorRefreshesDataAndDoorCountAndResetsItsCount()
        {
            var device = new SimulatedController();
            device.AddSensor(1, "S1", "", Data());
            device.AddSensor(1, "S2", "", Data());
            device.SetDoorCount(1, 0, 3);
            device.SetDoorCount(1, 1, 5);
            var circuit = await LoadSingleCircuit(device);
            var sensor = circuit.Sensors[1];
            var raised = new List<string>();
            // Records the names of raised properties in order, so the test can check exactly which
            // notifications each call causes.
            sensor.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Before this call the sensor had no flags and was open. TriggerDetected makes it
            // closed, so both Data and IsOpen are raised.
            device.SetSensorData(1, 1, Data(DiagnosticFlags.TriggerDetected, temperature: 31.5f));
            await sensor.RefreshDataAsync();
            Assert.Equal((31.5f, false), (sensor.Data.Temperature, sensor.IsOpen));
            Assert.Equal(new[] { nameof(Sensor.Data), nameof(Sensor.IsOpen) }, raised);

            raised.Clear();
            // Only the count changes here, so only Openings is raised.
            device.SetDoorCount(1, 1, 8);
            await sensor.RefreshOpeningCountAsync();
            Assert.Equal(8u, sensor.Openings);
            Assert.Equal(new[] { nameof(Sensor.Openings) }, raised);

            // The reset clears the local count and sends exactly one ResetDoorOpenCount write.
            await sensor.ResetOpeningCountAsync();
            Assert.Equal(0u, sensor.Openings);
            Assert.Equal(RequestCommand.ResetDoorOpenCount, Assert.Single(device.Writes).Command);
            // The other sensor's count (3) is unaffected by the reset.
            await circuit.Sensors[0].RefreshOpeningCountAsync();
            Assert.Equal(3u, circuit.Sensors[0].Openings);
        }

        [Fact]
        public async Task DataRefreshServiceRefreshesPassByPassSkipsWhilePausedAndStops()
        {
            var device = ScrDevice();
            device.AddSensor(0, "S1", "", Data());
            var circuits = (await new CircuitService(device).GetCircuitsAsync(null)).Circuits.ToList();
            var sensor = circuits[0].Sensors[0];
            // The pause predicate runs on the service's own threads, so the flag is read and
            // written with Volatile.
            var paused = false;
            // BlockingCollection lets the test wait, with a timeout, for values raised on the
            // service's threads.
            var temperatures = new BlockingCollection<float>();
            sensor.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Sensor.Data))
                {
                    temperatures.Add(sensor.Data.Temperature);
                }
            };
            var passes = new BlockingCollection<ScrServiceData>();
            var scrCounts = new TaskCompletionSource<ScrCountsResult>();
            // The service refreshes the given circuits, asks the predicate before each sensor
            // refresh and reads SCR data through ScrServiceDataService.
            var service = new DataRefreshService(circuits, () => Volatile.Read(ref paused), new ScrServiceDataService(device, new ConfigurationService(device)));
            service.ScrServiceDataReceived += (s, data) => passes.Add(data);
            service.ScrCountsReceived += (s, counts) => scrCounts.TrySetResult(counts);

            device.SetSensorData(0, 0, Data(temperature: 20f));
            device.SetDoorCount(0, 0, 9);
            service.Start();

            // The first pass delivers the SCR service data. Bytes 28 and 29 hold 0xAD and 0x0B,
            // which read back as ErrorCodeA 0x0BAD.
            Assert.Equal(0x0BAD, Next(passes).ErrorCodeA);
            // The same pass refreshes the sensor data (20) and the door count (9).
            Assert.Equal((20f, 9u), (Next(temperatures), sensor.Openings));
            // The counts event carries the device's SwitchCycleCount of 1234, and the wait is
            // bounded so a missing event fails the test.
            Assert.Equal(1234u, (await scrCounts.Task.WaitAsync(TimeSpan.FromSeconds(15))).SafetyRelaySwitchCycleCount);

            // The next pass starts two seconds after the first one ended, so it is paused.
            Volatile.Write(ref paused, true);
            device.SetSensorData(0, 0, Data(temperature: 30f));
            // While paused, a pass still delivers SCR data, but no sensor data is refreshed.
            Next(passes);
            Assert.Empty(temperatures);
            Volatile.Write(ref paused, false);
            // Once unpaused, the next pass picks up the temperature that was set during the pause.
            Assert.Equal(30f, Next(temperatures));

            service.Stop();
            Assert.False(service.IsRunning);
            device.SetSensorData(0, 0, Data(temperature: 40f));
            // Waiting three seconds is longer than the two-second gap between passes, so a pass
            // that still ran would show up here.
            await Task.Delay(TimeSpan.FromSeconds(3));
            Assert.Empty(temperatures);

            // A controller that leaves the relay probe unanswered is still refreshed.
            device.Configuration = null;
            // The service can be started again after Stop.
            service.Start();
            Assert.Equal(40f, Next(temperatures));
            service.Stop();
        }

        [Fact]
        public void ConfigurationIsReadFromItsThreeFormsAndRefusesAnUndefinedDevice()
        {
            // The short form with one length is 24 bytes. The date bytes 0x15 0x03 0x23 are BCD
            // for day 15, month 3, year 23, which gives 15 March 2023.
            var single = Configuration.FromBytes(ShortConfiguration(DiagnosticDevice.FieldDevice, 7));
            Assert.Equal((DiagnosticDevice.FieldDevice, "1.02", "B.01", new DateTime(2023, 3, 15), "12345678901"), (single.Device, single.SoftwareVersion, single.HardwareVersion, single.Date, single.OrderNumber));
            Assert.Equal(new byte[] { 7 }, single.CircuitLengths);
            // The enum field's DisplayTextAttribute gives the name the device is shown under.
            Assert.Equal("Feldgerät", typeof(DiagnosticDevice).GetField(single.Device.ToString()).GetCustomAttribute<DisplayTextAttribute>().GetText());

            var six = Configuration.FromBytes(ShortConfiguration(DiagnosticDevice.UsbNfcIOLink6Circuits, 1, 2, 3, 4, 5, 6));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, six.CircuitLengths);

            // In the long form the device byte sits at index 15 rather than first, and the lengths
            // start at index 32.
            var relay = Configuration.FromBytes(LongConfiguration(DiagnosticDevice.ScrDiWithIoLink, 4));
            Assert.Equal((DiagnosticDevice.ScrDiWithIoLink, "1.02", new DateTime(2023, 3, 15), "12345678901"), (relay.Device, relay.SoftwareVersion, relay.Date, relay.OrderNumber));
            Assert.Equal(new byte[] { 4 }, relay.CircuitLengths);

            // An unlisted device number maps to Unknown rather than failing. Only Undefined is
            // refused.
            Assert.Equal(DiagnosticDevice.Unknown, Configuration.FromBytes(ShortConfiguration((DiagnosticDevice)42, 1, 2, 3, 4, 5, 6)).Device);
            Assert.Throws<InvalidDataException>(() => Configuration.FromBytes(ShortConfiguration(DiagnosticDevice.Undefined, 0)));
        }

        [Fact]
        public async Task CircuitLengthsAreWrittenOnlyInTheCountTheDeviceTakes()
        {
            var device = new SimulatedController { Configuration = ShortConfiguration(DiagnosticDevice.FieldDevice, 7) };
            var service = new ConfigurationService(device);

            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.WriteCircuitLengthsAsync(new byte[] { 3, 3 }));
            await service.WriteCircuitLengthsAsync(new byte[] { 3 });
            // A device that takes one length still receives six bytes, padded with zeros.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 0, 0 }, Assert.Single(device.Writes).Data);
            Assert.Equal(new byte[] { 3 }, (await service.GetConfigurationAsync()).CircuitLengths);

            // A six-circuit device needs all six lengths, so one length alone is refused.
            device.Configuration = ShortConfiguration(DiagnosticDevice.UsbNfcIOLink6Circuits, 1, 1, 1, 1, 1, 1);
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.WriteCircuitLengthsAsync(new byte[] { 2 }));
            // Zero and 32 are both accepted as lengths.
            await service.WriteCircuitLengthsAsync(new byte[] { 2, 0, 4, 0, 0, 32 });
            Assert.Equal(new byte[] { 2, 0, 4, 0, 0, 32 }, (await service.GetConfigurationAsync()).CircuitLengths);

            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.WriteCircuitLengthsAsync(new byte[0]));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.WriteCircuitLengthsAsync(new byte[7]));
            // Seven bytes is refused as a count, while one length of 33 is refused as a value with
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => service.WriteCircuitLengthsAsync(new byte[] { 1, 1, 1, 1, 1, 33 }));
            device.Configuration = ShortConfiguration((DiagnosticDevice)42, 1, 1, 1, 1, 1, 1);
            // For an unknown device no length count applies, and the write is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.WriteCircuitLengthsAsync(new byte[] { 1 }));
            // Only the two accepted calls reached the device, so refused calls write nothing.
            Assert.Equal(2, device.Writes.Count);
        }

        [Fact]
        public async Task ScrCountsAreReadOnlyFromRelayDevicesAndTheFeedbackCountIsReset()
        {
            var device = new SimulatedController { Configuration = ShortConfiguration(DiagnosticDevice.FieldDevice, 1), SwitchCycleCount = 5 };
            var service = new ScrServiceDataService(device, new ConfigurationService(device));
            // A field device yields null even though the simulated device holds a count.
            Assert.Null(await service.GetCountsAsync());

            device = ScrDevice();
            service = new ScrServiceDataService(device, new ConfigurationService(device));
            device.SwitchCycleCount = uint.MaxValue;
            var counts = await service.GetCountsAsync();
            // The test expects a count of uint.MaxValue to be read as 0.
            Assert.Equal((0u, 7u), (counts.SafetyRelaySwitchCycleCount, counts.ExternalFeedbackCircuitSwitchCycleCount));

            device.SwitchCycleCount = 12;
            await service.ResetExternalFeedbackCicuitSwitchCycleCountAsync();
            counts = await service.GetCountsAsync();
            // Resetting clears only the external feedback count, and the relay count (12) stays as
            // it is.
            Assert.Equal((12u, 0u), (counts.SafetyRelaySwitchCycleCount, counts.ExternalFeedbackCircuitSwitchCycleCount));
        }

        [Fact]
        public async Task SrfErrorCollectionReportsANewErrorOnceUntilStopped()
        {
            var device = ScrDevice();
            device.AddSensor(3, "S1", "", Data());
            var circuits = (await new CircuitService(device).GetCircuitsAsync(null)).Circuits.ToList();
            var sensor = circuits[0].Sensors[0];
            var refresh = new DataRefreshService(circuits, () => false, new ScrServiceDataService(device, new ConfigurationService(device)));
            var collection = new SRFErrorCollectionService(circuits, refresh);
            var errors = new List<SRFErrorRecord>();
            var scrErrors = new List<SRFErrorRecord>();
            var passes = new BlockingCollection<ScrServiceData>();
            collection.NewErrorDetected += (s, e) => errors.Add(e);
            collection.NewScrErrorDetected += (s, e) => scrErrors.Add(e);

            // The collection is started before the error appears, so the first refresh that reads
            // the error is seen.
            collection.Start();
            refresh.ScrServiceDataReceived += (s, data) => passes.Add(data);
            device.SetSensorData(3, 0, Data(srfErrorA: 0x0102));
            await sensor.RefreshDataAsync();
            await sensor.RefreshDataAsync();
            // Two refreshes read the same SRF error 0x0102, and it is reported once with circuit 3
            // and sensor 0.
            Assert.Equal(new SRFErrorRecord { CircuitNumber = 3, SensorNumber = 0, ErrorOutputA = 0x0102 }, Assert.Single(errors));

            // Two refresh passes read the same SCR error: it is reported once.
            refresh.Start();
            Next(passes);
            Next(passes);
            refresh.Stop();
            // The SCR error carries no circuit or sensor number, so those fields keep their
            // defaults.
            Assert.Equal(new SRFErrorRecord { ErrorOutputA = 0x0BAD }, Assert.Single(scrErrors));

            // After Stop, a new error B (0x0009) is no longer reported.
            collection.Stop();
            device.SetSensorData(3, 0, Data(srfErrorB: 0x0009));
            await sensor.RefreshDataAsync();
            Assert.Single(errors);
        }

        [Fact]
        public async Task TextsAreSavedAndLoadedBack()
        {
            var device = DeviceWithOneCircuit(0);
            var circuits = (await new CircuitService(device).GetCircuitsAsync(null)).Circuits;
            using var file = new MemoryStream();

            await new SerializationService().SerializeAsync(file, circuits);
            // The stream is rewound so that DeserializeAsync reads from the start.
            file.Position = 0;
            var state = await new SerializationService().DeserializeAsync(file);

            var circuit = Assert.Single(state.Circuits);
            Assert.Equal((0, "Kreis", "Info", "Maschine", "Ort"), (circuit.ID, circuit.Name, circuit.Info, circuit.MachineName, circuit.MachinePosition));
            Assert.Equal(new[] { (0, "S1", "P1"), (1, "S2", "P2") }, circuit.Sensors.Select(s => (s.ID, s.Name, s.Position)));
        }

        [Fact]
        public async Task LoadingRefusesBadCountsAndIDsAndCutsOverlongTexts()
        {
            // Builds a saved circuit with the given ID and one sensor per given sensor ID.
            static Models.SavedState.Circuit Saved(int id, params int[] sensorIds) =>
                new Models.SavedState.Circuit { ID = id, Sensors = sensorIds.Select(s => new Models.SavedState.Sensor { ID = s }).ToArray() };

            // Each set breaks one bound. There are seven circuits, circuit ID 6, duplicate circuit
            // 1, 33 sensors, sensor ID 32 and duplicate sensor 4. That leaves circuit IDs 0 to 5
            // and sensor IDs 0 to 31 as valid.
            var refused = new[]
            {
                Enumerable.Range(0, 7).Select(id => Saved(id)).ToArray(),
                new[] { Saved(6) },
                new[] { Saved(1), Saved(1) },
                new[] { Saved(0, Enumerable.Range(0, 33).ToArray()) },
                new[] { Saved(0, 32) },
                new[] { Saved(0, 4, 4) },
            };
            foreach (var circuits in refused)
            {
                await Assert.ThrowsAsync<InvalidDataException>(() => Load(new State { Circuits = circuits }));
            }

            // Circuit 5 with sensor 31 sits at both upper bounds and is accepted.
            var overlong = Saved(5, 31);
            overlong.Name = new string('n', 40);
            overlong.Info = new string('i', 70);
            overlong.MachineName = new string('m', 33);
            overlong.Sensors[0].Position = new string('p', 33);
            var loaded = Assert.Single((await Load(new State { Circuits = new[] { overlong } })).Circuits);
            // Overlong texts are cut to 32 characters, except Info, which is cut to 64.
            Assert.Equal((32, 64, 32, 32), (loaded.Name.Length, loaded.Info.Length, loaded.MachineName.Length, loaded.Sensors[0].Position.Length));
        }

        [Fact]
        public async Task RenamingWritesTheDefaultPatterns()
        {
            // The renamer's default patterns come from the Tx dictionary, so Texts.txd is loaded
            // and the German culture is set.
            using (var texts = File.OpenRead("Texts.txd"))
            {
                Tx.LoadFromStream(texts);
            }

            Tx.SetCulture("de");
            var device = new SimulatedController();
            device.AddSensor(1, "", "", Data());
            var emergencyStop = Data();
            // Byte 3 of the sensor data marks the second sensor with EmergencyStopPattern, so it
            // is named "Not-Halt".
            emergencyStop[3] = (byte)Device.EmergencyStopPattern;
            device.AddSensor(1, "", "", emergencyStop);
            var circuit = await LoadSingleCircuit(device);

            await new CircuitAndSensorRenamer().RenameAsync(circuit, null);

            // Numbers are shown one-based: circuit 1 becomes "2", and sensor index 0 becomes
            // "2.01". Each circuit gives four writes and each sensor two.
            Assert.Equal(
                new[] { "Diagnosekreis 2", "Info Diagnosekreis 2", "Maschine 2", "Maschinenposition 2", "Sensor 2.01", "Position 2.01", "Not-Halt 2.02", "Position 2.02" },
                device.Writes.Select(w => Latin1.GetString(w.Data)));
            // The renamed texts are committed, so the models end up clean.
            Assert.False(circuit.IsDirty || circuit.Sensors.Any(s => s.IsDirty));
        }

        private static async Task<State> Load(State state)
        {
            using var file = new MemoryStream();
            // The file is written straight from a State, so tests can hand DeserializeAsync
            // counts, IDs and lengths they build by hand.
            new XmlSerializer(typeof(State)).Serialize(file, state);
            file.Position = 0;
            return await new SerializationService().DeserializeAsync(file);
        }

        private static T Next<T>(BlockingCollection<T> items)
        {
            // A missing value fails after 15 seconds instead of blocking the test forever.
            Assert.True(items.TryTake(out var item, TimeSpan.FromSeconds(15)), "Nothing arrived.");
            return item;
        }

        private static async Task<Circuit> LoadSingleCircuit(SimulatedController device)
        {
            return Assert.Single((await new CircuitService(device).GetCircuitsAsync(null)).Circuits);
        }

        /// <summary>
        /// These are the texts ("Kreis", "Info", "Maschine", "Ort", "S1"/"P1", "S2"/"P2") that the
        /// commit, revert and save tests compare against.
        /// </summary>
        private static SimulatedController DeviceWithOneCircuit(byte circuit)
        {
            var device = new SimulatedController();
            device.SetCircuitTexts(circuit, "Kreis", "Info", "Maschine", "Ort");
            device.AddSensor(circuit, "S1", "P1", Data());
            device.AddSensor(circuit, "S2", "P2", Data());
            return device;
        }

        private static SimulatedController ScrDevice()
        {
            // The device has a 42-byte SCR service block, a long configuration with one circuit
            // length, and counts of 1234 and 7.
            var serviceData = new byte[42];
            serviceData[28] = 0xAD;
            serviceData[29] = 0x0B;
            return new SimulatedController
            {
                Configuration = LongConfiguration(DiagnosticDevice.ScrDiWithIoLinkUsbNfc, 1),
                ScrServiceData = serviceData,
                SwitchCycleCount = 1234,
                ExternalFeedbackCircuitCount = 7,
            };
        }

        /// <summary>
        /// The 27 bytes of sensor data, little-endian.
        /// </summary>
        internal static byte[] Data(DiagnosticFlags flags = 0, ushort srfErrorA = 0, ushort srfErrorB = 0, float temperature = 0)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            // The layout is flags at bytes 0 to 1, nine zeros, SRF error A at 11, error B at 13,
            // the float temperature at 15, and eight zeros. That makes 2 + 9 + 2 + 2 + 4 + 8 = 27
            // bytes.
            writer.Write((ushort)flags);
            writer.Write(new byte[9]);
            writer.Write(srfErrorA);
            writer.Write(srfErrorB);
            writer.Write(temperature);
            writer.Write(new byte[8]);
            return stream.ToArray();
        }

        /// <summary>
        /// [device][software 4][hardware 4][date d m y BCD][order number 11][lengths]: 24 bytes
        /// with one length, 29 with six.
        /// </summary>
        private static byte[] ShortConfiguration(DiagnosticDevice device, params byte[] lengths)
        {
            // One device byte plus the 22-byte head gives 23 bytes, followed by the lengths.
            return new[] { (byte)device }.Concat(ConfigurationHead()).Concat(lengths).ToArray();
        }

        /// <summary>
        /// [4][software 4][hardware 4][date 3][device][order number 11][5][lengths 6][6][4]: 48 bytes.
        /// </summary>
        private static byte[] LongConfiguration(DiagnosticDevice device, params byte[] lengths)
        {
            var head = ConfigurationHead();
            // The head is split after 11 bytes, the versions and the date, so the device byte
            // comes before the order number. The zero padding of 16 minus the number of lengths
            // keeps the total at 48.
            return new byte[4].Concat(head.Take(11)).Concat(new[] { (byte)device }).Concat(head.Skip(11))
                .Concat(new byte[5]).Concat(lengths).Concat(new byte[6 - lengths.Length + 10]).ToArray();
        }

        private static byte[] ConfigurationHead()
        {
            // Eight ASCII version characters, three BCD date bytes and an 11-digit order number
            // make 22 bytes.
            return Encoding.ASCII.GetBytes("1.02B.01").Concat(new byte[] { 0x15, 0x03, 0x23 }).Concat(Encoding.ASCII.GetBytes("12345678901")).ToArray();
        }
    }
}
