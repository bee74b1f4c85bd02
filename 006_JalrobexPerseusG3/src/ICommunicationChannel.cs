namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A link to a hub that sends command text and reports received text as whole lines.
    /// </summary>
    public interface ICommunicationChannel : IDisposable
    {
        void Open();

        void Close();

        bool IsOpen { get; }

        void Send(string txData);

        event EventHandler<DataReceivedEventArgs> DataReceived;
    }

    /// <summary>
    /// The lines received in one read of a channel.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(IEnumerable<string> lines)
        {
            this.Lines = lines;
        }

        public IEnumerable<string> Lines { get; private set; }
    }

    internal static class StringExtensions
    {
        /// <summary>
        /// Splits text on any of the given line endings, dropping empty lines.
        /// </summary>
        internal static IEnumerable<string> ToCollectionOfLines(this string text, string[] lineEndings)
        {
            return text.Split(lineEndings, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
