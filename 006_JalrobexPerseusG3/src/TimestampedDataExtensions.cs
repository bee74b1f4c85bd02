namespace Jalrobex.PerseusG3
{
    using NodaTime;

    /// <summary>
    /// Helpers to determine whether timestamped data has expired.
    /// </summary>
    internal static class TimestampedDataExtensions
    {
        /// <summary>
        /// Determines whether a record is missing or older than the given time to live.
        /// </summary>
        /// <param name="record">timestamped record, may be null</param>
        /// <param name="timeToLive">maximum age of the record</param>
        /// <returns>true if the record is null or has expired</returns>
        internal static bool IsOlderThan(this ITimestampedData record, Duration timeToLive)
        {
            // A missing record counts as expired, so the first read always fetches from the
            // device.
            if (record == null)
            {
                return true;
            }

            // The check is strictly greater, so a record exactly as old as the time to live is
            // still fresh. For example, with a 250 ms time to live, a record aged 250 ms is kept
            // and one aged 251 ms is refetched.
            return SystemClock.Instance.GetCurrentInstant() - record.ValidAt > timeToLive;
        }
    }
}
