namespace Jalrobex.PerseusG3
{
    using System;

    /// <summary>
    /// Carries information about the transaction to handlers
    /// during the event that notifies the controller that a transaction has completed.
    /// </summary>
    internal class TransactionCompletedEventArgs : EventArgs
    {
        internal TransactionCompletedEventArgs(DeviceTransaction transaction)
        {
            this.Transaction = transaction;
        }

        /// <summary>
        /// Gets the completed transaction
        /// </summary>
        internal DeviceTransaction Transaction { get; private set; }

        /// <summary>
        /// Flag for the handler to note that the transaction was handled by that handler
        /// </summary>
        internal bool Handled { get; set; }
    }
}
