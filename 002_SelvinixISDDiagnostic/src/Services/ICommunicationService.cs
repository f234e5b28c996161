/*
 * Contract for the link to the hardware. It covers port discovery and selection (UpdatePorts,
 * AvailablePorts, Port), the connection lifecycle (ConnectAsync, Disconnect, IsConnected,
 * CanConnect), typed reads driven by read requests, and writes driven by write requests. It raises
 * property change notifications and is disposable, so callers own its lifetime.
 */
using System;
using System.Collections.Generic;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Services
{
    public interface ICommunicationService : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        System.Threading.Tasks.Task ConnectAsync();
        void Disconnect();
        void UpdatePorts();
        /// <summary>
        /// The generic getters differ only in how the response payload is returned: as a string, a
        /// single byte or raw bytes.
        /// </summary>
        System.Threading.Tasks.Task<string> GetStringAsync(IReadRequest request);
        System.Threading.Tasks.Task<byte> GetByteAsync(IReadRequest request);
        System.Threading.Tasks.Task<byte[]> GetBytesAsync(IReadRequest request);
        System.Threading.Tasks.Task<SensorData> GetSensorDataAsync(SensorDataReadRequest request);
        System.Threading.Tasks.Task<uint> GetDoorOpenCountAsync(DoorOpenCountReadRequest request);
        /// <summary>
        /// Unlike the request-based reads, this takes no request object. lastPosition is optional
        /// and null by default, and progress may be null.
        /// </summary>
        System.Threading.Tasks.Task<TeachDataResult> GetTeachDataAsync(int? lastPosition = null, IProgress<double> progress = null);
        System.Threading.Tasks.Task<ErrorDataResult> GetErrorDataAsync(IProgress<double> progress = null);
        System.Threading.Tasks.Task<DateTime> GetTimestampAsync();
        /// <summary>
        /// Writes return no data. A failure can only surface through the task.
        /// </summary>
        System.Threading.Tasks.Task SendRequestAsync(IWriteRequest request);
        void CleanUp();
        bool IsConnected { get; }
        bool CanConnect { get; }
        IEnumerable<string> AvailablePorts { get; }
        string Port { get; set; }
    }
}
