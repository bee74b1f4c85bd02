namespace Jalrobex.PerseusG3
{
    using System;

    /// <summary>
    /// A factory for hub controllers 
    /// </summary>
    internal class ReferenceCountedHubControllerFactory
    {
        /// <summary>
        /// Connection string to pass to the communication channel factory
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Transaction ID generator to pass to the hub controller
        /// </summary>
        private readonly ITransactionIdGenerator tidGenerator;

        /// <summary>
        /// the hub controller managed by this factory
        /// </summary>
        private volatile HubController controller;

        /// <summary>
        /// hubcontroller instance ref count
        /// </summary>
        private volatile int referenceCount;

        /// <summary>
        /// Thread-safe section
        /// </summary>
        private readonly object threadSafety = new object();

        /// <summary>
        /// Creates an instance of the reference countd hub controller factory.
        /// Clears the reference count at construct-time.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tidGenerator"></param>
        internal ReferenceCountedHubControllerFactory(string connectionString, ITransactionIdGenerator tidGenerator = null)
        {
            lock (this.threadSafety)
            {
                this.connectionString = connectionString;
                // When no generator is given, IDs cycle up to 99, the most a response header's two
                // digits carry.
                this.tidGenerator = tidGenerator ?? new CyclicalTransactionIdGenerator(99);

                this.referenceCount = 0;
            }
        }

        /// <summary>
        /// Returns a hub controller instance. Updates the ref count if the instance already exists.
        /// </summary>
        /// <returns>an instance of hub controller</returns>
        internal HubController GetHubController()
        {
            // This guard runs before the lock because both fields are fixed at construction.
            if ((string.IsNullOrEmpty(this.connectionString) == true) || (this.tidGenerator == null))
            {
                throw new System.Exception("Can't create a hub instance without a valid connection string and transaction ID generator");
            }

            lock (this.threadSafety)
            {
                // If the controller doesn't exists, the reference count is zero.
                // Set it to one and create a hub controller. 
                if (this.controller == null)
                {
                    var channel = this.CreateCommunicationChannel(this.connectionString);
                    var hubController = new HubController(channel, this.tidGenerator);
                    // The first caller opens the channel, and later callers share it without
                    // reopening. A channel that fails to open is not kept.
                    hubController.Open();
                    this.controller = hubController;
                    this.referenceCount = 1;
                }
                else
                {
                    this.referenceCount++;
                }

                return this.controller;
            }
        }

        /// <summary>
        /// Creates a communication channel
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>ICommunicationChannel</returns>
        private ICommunicationChannel CreateCommunicationChannel(string connectionString)
        {
            return CommunicationsChannelFactory.FromConnectionString(connectionString);
        }

        /// <summary>
        /// Releases the hub controller handle. Decrements ref count.
        /// Calls close at the end on the controller to prevent memory leakage
        /// </summary>
        /// <returns>isShutdown</returns>
        internal bool ReleaseHubController()
        {
            // Releasing more times than the controller was acquired throws instead of driving the
            // count negative.
            if (this.referenceCount < 1)
            {
                throw new System.Exception("Can't release the hub controller when there are no instances");
            }

            lock (this.threadSafety)
            {
                // If one instance, close the connection and null the object for later creation
                if (--this.referenceCount == 0)
                {
                    this.controller.Close();
                    this.controller = null;
                }

                // Return true if all clients are gone to trigger a system-wide shutdown of the cached
                // hub controller
                return this.referenceCount == 0;
            }
        }
    }
}
