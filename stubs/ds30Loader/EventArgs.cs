// Stand-in for the ds30 Loader library (a PIC bootloader library that no registry serves): the arguments
// of its parse, validate and write events. Own code, written from the firmware tool's event handlers.
using System;

namespace ds30Loader
{
    public class clsHexFileParseEventArgs : EventArgs
    {
        public enum EventType { evtStart, evtVerbose, evtWarning, evtError, evtSucceeded }

        public EventType eventType;
        public string message;

        public clsHexFileParseEventArgs(EventType eventType, string message)
        {
            this.eventType = eventType;
            this.message = message;
        }
    }

    public class clsHexFileValidateEventArgs : EventArgs
    {
        public enum EventType { evtStart, evtVerbose, evtSucceeded }

        public EventType eventType;
        public string message;

        public clsHexFileValidateEventArgs(EventType eventType, string message)
        {
            this.eventType = eventType;
            this.message = message;
        }
    }

    public class clsWriteingEventArgs : EventArgs
    {
        public enum EventType
        {
            evtOperationStarted, evtReady, evtPort, evtInformation, evtError,
            evtOperationStart, evtOperationProgress, evtOperationEnd, evtOperationSucceeded
        }

        public EventType eventType;
        public string message;
        public int tabLevel;           // for the progress events: the percent done

        public clsWriteingEventArgs(EventType eventType, string message, int tabLevel)
        {
            this.eventType = eventType;
            this.message = message;
            this.tabLevel = tabLevel;
        }
    }
}
