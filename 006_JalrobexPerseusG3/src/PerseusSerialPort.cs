namespace Jalrobex.PerseusG3
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// The members of a serial port that SerialCommunicationChannel uses.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        string PortName { get; set; }

        int BaudRate { get; set; }

        Parity Parity { get; set; }

        int DataBits { get; set; }

        StopBits StopBits { get; set; }

        bool IsOpen { get; }

        void Open();

        void Close();

        void Write(string text);

        string ReadExisting();

        event SerialDataReceivedEventHandler DataReceived;
    }

    /// <summary>
    /// The system serial port, seen through ISerialPort.
    /// </summary>
    public class PerseusSerialPort : SerialPort, ISerialPort
    {
    }
}
