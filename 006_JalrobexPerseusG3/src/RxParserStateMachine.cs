namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Implements a state machine to decode responses from the DRDO controller 
    /// and translate the responses to transactions.
    /// There are two states that this machine may be in:
    /// * Waiting for Response Start: Most data received is simply echo
    /// * Gathering Payload: A response has been detected and subsequent strings are to be parsed as
    ///   part of the response payload instead of as a response header.
    /// </summary>
    internal class RxParserStateMachine
    {
        /// <summary>
        /// Static regex to detect the header signature of a transaction response.
        /// A header is either '!' alone or '!NN' where NN is a two-digit transaction ID.
        /// </summary>
        private static readonly Regex ParseResponseHeader = new Regex(Protocol.RspHeaderRegex);

        /// <summary>
        /// Called once per completed response, on the thread that feeds lines in.
        /// </summary>
        private readonly Action<DeviceResponse> notifyResponseAccepted;

        /// <summary>
        /// Inidicates the current state the machine is in
        /// </summary>
        internal IParserState CurrentState;

        /// <summary>
        /// Waiting for start is default before contruction
        /// </summary>
        /// <param name="responseDecodedAction"></param>
        internal RxParserStateMachine(Action<DeviceResponse> responseDecodedAction)
        {
            this.notifyResponseAccepted = responseDecodedAction;
            this.CurrentState = new WaitingForStart(this);
        }
        
        /// <summary>
        /// Notify the state machine owner that a response was decoded from an incoming stream of characters.
        /// </summary>
        /// <param name="response">a device response object that has been populated during the parse</param>
        private void NotifyResponse(DeviceResponse response)
        {
            this.notifyResponseAccepted(response);
        }
        
        /// <summary>
        /// Process a line of incoming data. Depending on the state the parser is in, the line data is either
        /// discarded (because it is an echo of the command) or appended to the response payload.
        /// </summary>
        /// <param name="rxLine">a fragment of a received response</param>
        internal void ProcessIncomingLine(string rxLine)
        {
            var lastState = this.CurrentState;
            // Each state returns the next state, which is either itself or a new state object. A
            // new object replaces the current one, and any partial payload it held is discarded.
            var state = this.CurrentState.ProcessIncomingLine(rxLine);
            if (lastState != state)
            {
                this.CurrentState = state;
            }
        }

        /// <summary>
        /// Detects if a string contains the response marker ('!' character optionally followed by two digits)
        /// </summary>
        /// <param name="payload">rx data string to process</param>
        /// <returns>transition state if the payload is a start of response marker, null if not</returns>
        private IParserState DetectStartOfResponseMarker(string payload)
        {
            var match = ParseResponseHeader.Match(payload);
            if (match.Success)
            {
                if (match.Groups["TID"].Success)
                {
                    // The two-digit group always parses, giving a value from 0 to 99.
                    var transactionId = int.Parse(match.Groups["TID"].Value);
                    return new GatheringPayload(this, payload, transactionId);
                }

                // A bare "!" gives a response without a transaction ID.
                return new GatheringPayload(this, payload, null);
            }

            return null;
        }

        /// <summary>
        /// Waits until it receives a string that contains the start of response marker
        /// before transitioning to GatheringPayload.
        /// </summary>
        public class WaitingForStart : IParserState
        {
            public IParserState ProcessIncomingLine(string payload)
            {
                return owner.DetectStartOfResponseMarker(payload) ?? this;
            }

            /// <summary>
            /// Construct the waiting state and connect to an owner for a callback
            /// </summary>
            /// <param name="owner">owner device</param>
            internal WaitingForStart(RxParserStateMachine owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// owner device
            /// </summary>
            private readonly RxParserStateMachine owner;
        }

        /// <summary>
        /// Gathers payload lines after a start of response marker has been received.
        /// When the "END" marker has been received this triggers a 'response received' 
        /// event in the machine's owner and resets itself to WaitingForStart.
        /// </summary>
        public class GatheringPayload : IParserState
        {
            /// <summary>
            /// A reference to the device response
            /// </summary>
            public readonly DeviceResponse response;
            
            /// <summary>
            /// The device processor that owns this parser state machine.
            /// This is a back-reference that allows the state machine to 
            /// notify the device that it has completed.
            /// </summary>
            private readonly RxParserStateMachine owner;
            
            /// <summary>
            /// Constructs a response object and saves the transaction ID for
            /// correlation and automatic routing of completion events to the commanding code.
            /// </summary>
            /// <param name="owner">state machine that created and owns this state, used for notification a response completed</param>
            /// <param name="header">start of the response payload, which starts with '!'</param>
            /// <param name="transactionId">optional transaction ID</param>
            public GatheringPayload(RxParserStateMachine owner, string header, int? transactionId)
            {
                this.owner = owner;
                this.response = new DeviceResponse(transactionId);
                // The header line is kept in RawPayload, so the raw text starts with "!".
                this.response.RawPayload.Add(header);
            }
             
            /// <summary>
            /// Main entry point for state processing
            /// </summary>
            /// <param name="payload">input received data</param>
            /// <returns>next state</returns>
            public IParserState ProcessIncomingLine(string payload)
            {
                // Check for the existence of an unexpected start of response marker.
                // Discard any in-progress response data and start fresh.
                var newResponseMarker = this.owner.DetectStartOfResponseMarker(payload);
                // A new header abandons the current response without notifying anyone, so that
                // response is lost.
                if (newResponseMarker != null)
                {
                    return newResponseMarker;
                }

                // The END line is also stored in RawPayload before the response is completed.
                this.response.RawPayload.Add(payload);

                // Process an end of payload
                if (payload == Protocol.RspEndOfPayloadMarker)
                {
                    this.EndOfPayloadReceived();
                    return new WaitingForStart(this.owner);
                }

                // Process a key=value pair
                try
                {
                    var newPayloadItem = CreateKeyValuePair(payload);
                    // A repeated key overwrites its earlier value.
                    this.response[newPayloadItem.Key] = newPayloadItem.Value;
                }
                catch (ArgumentException ex)
                {
                    var message = string.Format("Exception parsing response payload [{0}]: {1}", payload, ex.Message);

                    // Malformed lines are logged and skipped, and gathering carries on.
                    EventLogger.LogMessage(message, TraceLevel.Error);
                }

                return this;
            }

            /// <summary>
            /// Notifies the owner that a response is completed and returns the WaitingForStart state.
            /// </summary>
            protected IParserState EndOfPayloadReceived()
            {
                this.owner.NotifyResponse(this.response);
                return new WaitingForStart(this.owner);
            }

            /// <summary>
            /// Transforms a record of the format '[Whitespace] KEY [Whitespace] = [whitespace] VALUE' into a KeyValuePair
            /// object with the key stored in the left-hand side of the equals sign and the value stored in the right-hand side of the equals sign with whitespace trimmed
            /// </summary>
            /// <param name="record">data to parse</param>
            /// <returns>A new KeyValuePair object</returns>
            /// <exception cref="ArgumentException">record is empty or an equals sign was not found in the record so it can't be parsed</exception>
            private static KeyValuePair<string, string> CreateKeyValuePair(string record)
            {
                // The split is on the last '=', so "A=B = 5" gives key "A=B" and value "5".
                int lastEqualsSign = record.LastIndexOf('=');
                // This length check also runs when no '=' exists: for "abc" the index is -1 and
                // the result is 3, so it passes and the next check catches it. A line ending in
                // '=' fails here.
                if (record.Length - lastEqualsSign - 1 < 1)
                {
                    throw new ArgumentException("The record does not appear to contain a value.");
                }

                if (lastEqualsSign < 0)
                {
                    throw new ArgumentException("No equals sign found, unable to parse the record.");
                }

                // A line starting with '=' has no key.
                if (lastEqualsSign < 1)
                {
                    throw new ArgumentException("The record does not appear to contain a key.");
                }

                var key = record.Substring(0, lastEqualsSign).Trim();
                // The value may still trim to an empty string, for example from "Key =  ".
                var value = record.Substring(lastEqualsSign + 1).Trim();

                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("The record does not appear to contain a valid key name.");
                }

                return new KeyValuePair<string, string>(key, value);
            }
        }
    }
}
