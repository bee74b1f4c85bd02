/*
 * A sealed, serializable exception whose three constructors only pass an optional message and
 * inner exception on to Exception.
 */
namespace Jalrobex.PerseusG3
{
    using System;

    [Serializable]
    public sealed class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
