// Stand-in for the ASCOM Platform's exceptions (ASCOM.Exceptions), which no registry serves: the
// exception types that the Perseus code throws, each a DriverException.
using System;

namespace ASCOM
{
    [Serializable]
    public class DriverException : Exception
    {
        /// <summary>
        /// Unlike the ASCOM Platform's DriverException, which also takes an error number and
        /// exposes it as Number, this stub keeps only a message.
        /// </summary>
        public DriverException(string message) : base(message) { }
    }

    [Serializable]
    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message) { }
    }

    [Serializable]
    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string message) : base(message) { }

        public InvalidValueException(string propertyOrMethod, string value, string range)
            : base(string.Format("{0} - '{1}' is an invalid value. The valid range is: {2}.", propertyOrMethod, value, range)) { }
    }

    [Serializable]
    public class InvalidOperationException : DriverException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    [Serializable]
    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string method) : base(method + " is not implemented in this driver.") { }
    }

    [Serializable]
    public class ActionNotImplementedException : DriverException
    {
        public ActionNotImplementedException(string action) : base("Action " + action + " is not implemented by this driver.") { }
    }
}
