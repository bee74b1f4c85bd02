/*
 * Turns a connection string into a device driver: PerseusIdentifier classifies the string, and
 * each of the two known kinds gets its own class built from that same string.
 */
using System;

using Jalrobex.PerseusG2;
using Jalrobex.PerseusG3;
using Jalrobex.PerseusInterfaces;

namespace Jalrobex.PerseusController
{
    internal static class PerseusFactory
    {
        internal static IPerseus CreatePerseus(string connectionstring){
            var type = PerseusIdentifier.DeterminePerseusType(connectionstring);
            switch(type){
                case PerseusTypes.Unknown2in1:
                    return new PerseusG2.PerseusG2(connectionstring);
                case PerseusTypes.Unknown3in1: 
                    return new PerseusG3.PerseusG3(connectionstring);
                // Unknown, which includes null or empty input, ends up here and throws.
                default:                       
                    throw new PlatformNotSupportedException("Could not identify Perseus type.");
            }
        }
    }
}
