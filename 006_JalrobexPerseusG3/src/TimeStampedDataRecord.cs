namespace Jalrobex.PerseusG3
{
    using NodaTime;

    /// <summary>
    /// Base record for timestamped device data and cached data,
    /// whose timestamp is used to determine when the data has expired.
    /// </summary>
    public class TimeStampedDataRecord : ITimestampedData
    {
        /// <summary>
        /// Stamps the data with the current time.
        /// </summary>
        public TimeStampedDataRecord()
        {
            this.ValidAt = SystemClock.Instance.GetCurrentInstant();
        }

        /// <summary>
        /// This lets derived records carry a known time instead of construction time.
        /// </summary>
        protected TimeStampedDataRecord(Instant timestamp)
        {
            this.ValidAt = timestamp;
        }

        public Instant ValidAt { get; private set; }
    }
}
