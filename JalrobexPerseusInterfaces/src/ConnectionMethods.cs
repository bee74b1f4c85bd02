/*
 * Names the two ways of reaching a hub: a serial line or Ethernet.
 */
namespace Jalrobex
{
    public enum ConnectionMethods
    {
        Serial,
        Ethernet
    }
}
