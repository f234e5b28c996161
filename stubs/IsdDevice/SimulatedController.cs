// Stand-in for the diagnostic controller and its serial link (no hardware here): an in-memory
// controller behind ICommunicationService. Every request is answered from the bytes of its packet
// (command, address or data code, write data) and the controller state below; writes change it.
// The typed reads decode the payload as the app's CommunicationService does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;

namespace IsdDevice
{
    /// <summary>
    /// In-memory diagnostic controller: circuit lengths (two blocks), circuit and sensor texts,
    /// sensor data and door counts, configuration and SCR data. The teach and error logs and the
    /// clock are not kept: the app's CommunicationService reads those.
    /// </summary>
    public class SimulatedController : ICommunicationService
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(Parameters.CodePage);

        private readonly object _lock = new object();
        private readonly byte[] _circuitLengths = new byte[2 * Bounds.MaximumCircuitCount];
        // Texts by read command and address (read command << 16 | address).
        private readonly Dictionary<int, byte[]> _texts = new Dictionary<int, byte[]>();
        // Sensors by address ((circuit << 5) | sensor): 27 data bytes and the door count.
        private readonly Dictionary<int, SensorState> _sensors = new Dictionary<int, SensorState>();
        private bool _isConnected = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }

        public bool CanConnect => !IsConnected;

        public IEnumerable<string> AvailablePorts => new string[0];

        public string Port { get; set; }

        /// <summary>
        /// The configuration block the controller sends (24, 29 or 48 bytes).
        /// </summary>
        public byte[] Configuration { get; set; }

        /// <summary>
        /// Only a controller with a safety relay (device 5 to 8 in the configuration) answers the
        /// SCR requests.
        /// </summary>
        private bool IsScrDevice => Configuration != null &&
            (DiagnosticDevice)Configuration[Configuration.Length == 48 ? 15 : 0] is >= DiagnosticDevice.ScrDiWithIoLink and <= DiagnosticDevice.ScrDiWithIoLinkUsbNfc8PNP;

        /// <summary>
        /// The 42 bytes of SCR service data.
        /// </summary>
        public byte[] ScrServiceData { get; set; }

        public uint SwitchCycleCount { get; set; }

        public uint ExternalFeedbackCircuitCount { get; set; }

        /// <summary>
        /// Every write packet that reached the controller, in order.
        /// </summary>
        public List<WriteRequestPacket> Writes { get; } = new List<WriteRequestPacket>();

        public void SetCircuitLength(byte circuit, byte first, byte second)
        {
            lock (_lock)
            {
                _circuitLengths[circuit] = first;
                _circuitLengths[Bounds.MaximumCircuitCount + circuit] = second;
            }
        }

        public void SetCircuitTexts(byte circuit, string name, string info, string machineName, string machinePosition)
        {
            var address = circuit << 5;
            lock (_lock)
            {
                _texts[Key(RequestCommand.ReadCircuitName, address)] = Latin1.GetBytes(name);
                _texts[Key(RequestCommand.ReadCircuitInfo, address)] = Latin1.GetBytes(info);
                _texts[Key(RequestCommand.ReadMachineName, address)] = Latin1.GetBytes(machineName);
                _texts[Key(RequestCommand.ReadMachinePosition, address)] = Latin1.GetBytes(machinePosition);
            }
        }

        /// <summary>
        /// Appends a sensor to the chain of <paramref name="circuit"/>; both length blocks then
        /// count it.
        /// </summary>
        /// <returns>The sensor number.</returns>
        public byte AddSensor(byte circuit, string name, string position, byte[] data)
        {
            lock (_lock)
            {
                var sensor = _circuitLengths[circuit];
                var address = (circuit << 5) | sensor;
                _sensors[address] = new SensorState { Data = data };
                _texts[Key(RequestCommand.ReadSensorName, address)] = Latin1.GetBytes(name);
                _texts[Key(RequestCommand.ReadSensorPosition, address)] = Latin1.GetBytes(position);
                SetCircuitLength(circuit, (byte)(sensor + 1), (byte)(sensor + 1));
                return sensor;
            }
        }

        public void SetSensorData(byte circuit, byte sensor, byte[] data)
        {
            lock (_lock)
            {
                GetSensor((circuit << 5) | sensor).Data = data;
            }
        }

        public void SetDoorCount(byte circuit, byte sensor, uint count)
        {
            lock (_lock)
            {
                GetSensor((circuit << 5) | sensor).DoorCount = count;
            }
        }

        public Task ConnectAsync() => Task.FromResult(IsConnected = true);

        public void Disconnect() => IsConnected = false;

        public void UpdatePorts()
        {
        }

        public void CleanUp()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The text ends at the first 0x00 or 0xFF.
        /// </summary>
        public Task<string> GetStringAsync(IReadRequest request) =>
            Read(request, content => Latin1.GetString(content.TakeWhile(b => b != 0 && b != 0xFF).ToArray()));

        public Task<byte> GetByteAsync(IReadRequest request) => Read(request, content => content[0]);

        public Task<byte[]> GetBytesAsync(IReadRequest request) => Read(request, content => content);

        public Task<SensorData> GetSensorDataAsync(SensorDataReadRequest request) => Read(request, SensorData.FromBytes);

        /// <summary>
        /// The count is sent big-endian.
        /// </summary>
        public Task<uint> GetDoorOpenCountAsync(DoorOpenCountReadRequest request) =>
            Read(request, content => (uint)((content[0] << 24) | (content[1] << 16) | (content[2] << 8) | content[3]));

        public Task<DateTime> GetTimestampAsync() => throw new NotSupportedException();

        public Task SendRequestAsync(IWriteRequest request)
        {
            var packet = request.GetPacket();
            return Task.Run(() =>
            {
                Transfer(packet.GetBytes());
                lock (_lock)
                {
                    Writes.Add(packet);
                }
            });
        }

        public Task<TeachDataResult> GetTeachDataAsync(int? lastPosition = null, IProgress<double> progress = null) => throw new NotSupportedException();

        public Task<ErrorDataResult> GetErrorDataAsync(IProgress<double> progress = null) => throw new NotSupportedException();

        private Task<T> Read<T>(IReadRequest request, Func<byte[], T> decode)
        {
            var bytes = request.GetPacket().GetBytes();
            // A copy, as the decoders may change the bytes they are given.
            return Task.Run(() => decode(Transfer(bytes).ToArray()));
        }

        /// <summary>
        /// Checks the request frame, then answers it: the payload of a read, null for a write.
        /// </summary>
        private byte[] Transfer(byte[] frame)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Keine Verbindung zum Diagnosegerät.");
            }

            var length = (frame[1] << 8) | frame[2];
            if (frame[0] != 0xFA || length != frame.Length - 2 || frame[length] != 0x0D || frame[length + 1] != 0x0A
                || CRC16.ComputeChecksum(frame.Take(length - 2)) != ((frame[length - 2] << 8) | frame[length - 1]))
            {
                throw new InvalidDataException("Ungültiges Anfragepaket.");
            }

            var command = (RequestCommand)frame[4];
            var address = (frame[5] << 8) | frame[6];
            var data = frame.Skip(7).Take(length - 9).ToArray();

            lock (_lock)
            {
                switch (command)
                {
                    case RequestCommand.ReadCircuitLengths:
                        return _circuitLengths;
                    case RequestCommand.ReadSensorName:
                    case RequestCommand.ReadSensorPosition:
                    case RequestCommand.ReadMachineName:
                    case RequestCommand.ReadMachinePosition:
                    case RequestCommand.ReadCircuitName:
                    case RequestCommand.ReadCircuitInfo:
                        return _texts.TryGetValue(Key(command, address), out var text) && text.Length > 0 ? text : new byte[1];
                    case RequestCommand.WriteSensorName:
                    case RequestCommand.WriteSensorPosition:
                    case RequestCommand.WriteMachineName:
                    case RequestCommand.WriteMachinePosition:
                    case RequestCommand.WriteCircuitName:
                    case RequestCommand.WriteCircuitInfo:
                        _texts[Key((RequestCommand)((byte)command & 0x7F), address)] = data;
                        return null;
                    case RequestCommand.ReadSensorData:
                        return GetSensor(address).Data;
                    case RequestCommand.ReadDoorOpenCount:
                        var count = GetSensor(address).DoorCount;
                        return new[] { (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count };
                    case RequestCommand.ResetDoorOpenCount:
                        // The reset command numbers the sensors (circuit << 8) | sensor.
                        var sensor = address & 0xFF;
                        GetSensor(sensor < Bounds.MaximumSensorCountPerCircuit ? ((address >> 8) << 5) | sensor : -1).DoorCount = 0;
                        return null;
                    case RequestCommand.ReadConfiguration:
                        return Configuration ?? throw new TimeoutException("Das Diagnosegerät hat keine Konfiguration.");
                    case RequestCommand.WriteConfiguration:
                        // The lengths sit after the order number: at byte 23 of the short forms,
                        // at byte 32 of the 48-byte form.
                        var offset = Configuration.Length == 48 ? 32 : 23;
                        Array.Copy(data, 0, Configuration, offset, Math.Min(data.Length, Configuration.Length - offset));
                        return null;
                    case RequestCommand.ReadScrServiceData when IsScrDevice:
                        return ScrServiceData;
                    case RequestCommand.ReadSafetyRelaySwitchCycleAndFeedbackCircuitData when IsScrDevice:
                        return BitConverter.GetBytes(SwitchCycleCount).Concat(BitConverter.GetBytes(ExternalFeedbackCircuitCount)).ToArray();
                    case RequestCommand.ResetExternalFeedbackCircuitCount when IsScrDevice:
                        ExternalFeedbackCircuitCount = 0;
                        return null;
                    default:
                        throw new NotSupportedException($"Unbekannter Befehl 0x{frame[4]:X2}.");
                }
            }
        }

        /// <summary>
        /// A sensor that is not in the chain never answers.
        /// </summary>
        private SensorState GetSensor(int address) =>
            _sensors.TryGetValue(address, out var sensor) ? sensor : throw new TimeoutException($"Kein Sensor an Adresse 0x{address:X4}.");

        private static int Key(RequestCommand readCommand, int address) => ((byte)readCommand << 16) | address;

        private sealed class SensorState
        {
            public byte[] Data;
            public uint DoorCount;
        }
    }
}
