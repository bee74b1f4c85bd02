using System;

namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// Names the reply key that a property is bound from; a list property takes one per item, in
    /// Sequence order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PerseusProtocolKeyNameAttribute : Attribute
    {
        public PerseusProtocolKeyNameAttribute(string keyName, int sequence = 0)
        {
            KeyName = keyName;
            Sequence = sequence;
        }

        public string KeyName { get; private set; }

        public int Sequence { get; private set; }
    }
}
