namespace Jalrobex.PerseusG3
{
    /// <summary>
    /// Hands out the transaction IDs that pair commands with their replies.
    /// </summary>
    internal interface ITransactionIdGenerator
    {
        int Next();
    }

    /// <summary>
    /// Counts 1, 2, ... up to max, then starts again at 1.
    /// </summary>
    internal class CyclicalTransactionIdGenerator : ITransactionIdGenerator
    {
        private readonly int max;

        private readonly object sync = new object();

        private int last;

        internal CyclicalTransactionIdGenerator(int max)
        {
            this.max = max;
        }

        public int Next()
        {
            lock (this.sync)
            {
                this.last = this.last >= this.max ? 1 : this.last + 1;
                return this.last;
            }
        }
    }
}
