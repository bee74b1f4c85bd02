/*
 * Classifies a connection string by device generation. Null or empty gives Unknown. A string that
 * parses as an IPv4 or IPv6 address gives Unknown3in1 without any traffic. A name found among the
 * machine's serial ports is probed at 115200 baud, then at 19200, with each read waiting up to one
 * second.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Jalrobex.PerseusInterfaces;

namespace Jalrobex.PerseusController
{

    public static class PerseusIdentifier
    {
        public static PerseusTypes DeterminePerseusType(string connectionString){
            if (connectionString == null || connectionString == string.Empty){
                return PerseusTypes.Unknown;
            }

            // Only the address format is checked, so an unreachable address still counts as
            // Unknown3in1.
            if(IPAddress.TryParse(connectionString, out IPAddress address)){
                AddressFamily add = address.AddressFamily;
                if(add == AddressFamily.InterNetwork || add == AddressFamily.InterNetworkV6){
                    return PerseusTypes.Unknown3in1;
                }
            }

            //connection string is a com port  
            if(SerialPort.GetPortNames().Contains(connectionString)){
                // The match against GetPortNames is exact and case-sensitive, so a differently
                // cased port name falls through to Unknown.
                return FindPerseusTypeFromSerialPort(connectionString);
            }

            return PerseusTypes.Unknown;
        }

        internal static PerseusTypes FindPerseusTypeFromSerialPort(string comPort, PerseusTypes defaulttype = PerseusTypes.Unknown3in1){
            //check g3
            using(var port = new SerialPort(comPort)){
                // A timeout here is swallowed and probing moves on to the slower rate; any other
                // exception, such as failing to open the port, leaves the method.
                try {
                    port.BaudRate = 115200;
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.StopBits = StopBits.One;
                    port.ReadTimeout = 1000;
                    port.Open();
                    // Drops stale bytes so ReadLine sees only the reply to the query written next.
                    port.DiscardInBuffer();
                    port.WriteLine("<H123GETCFG>");
                    var data = port.ReadLine();
                    if(data.Contains("!23")){ //we got something back, disconnect and return g3
                        return PerseusTypes.Unknown3in1;
                    }
                } catch(TimeoutException) {;}
            }

            //check g2
            using(var port = new SerialPort(comPort)){
                try {
                    port.BaudRate = 19200;
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.StopBits = StopBits.One;
                    port.ReadTimeout = 1000;
                    port.Open();
                    port.DiscardInBuffer();
                    port.WriteLine("RR0000");
                    string position = port.ReadLine();
                    if(position.Contains("!")){ //we got something back, disconnect and return g2
                        return PerseusTypes.Unknown2in1;
                    }
                }
                catch{
                    // Any failure at this rate, a timeout included, gives Unknown.
                    return PerseusTypes.Unknown;
                }//timeout
            }
            return PerseusTypes.Unknown;
        }
    }
}
