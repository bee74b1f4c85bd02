using System;
using System.Collections.Generic;
using System.Net;

namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// What every Perseus driver offers, whatever the generation of the device behind it.
    /// </summary>
    public interface IPerseus
    {
        PerseusTypes PerseusType { get; }
        /// <summary>
        /// Raised with the new port number as the sender.
        /// </summary>
        event EventHandler PortChanged;
        string ConnnectionString { get; set; }
        string SerialNumber { get; }
        void LEDsOn(bool on);
        bool IsHomed { get; }
        void Home();
        bool IsMoving { get; }
        bool Connected { get; set; }
        int CurrentPortNumber { get; }
        string FirmwareVersion { get; }
        Stack<int> PortChangeStack { get; }
        void GoToPort(int portnumber);
        bool LEDOn { get; set; }
        IPSettings CurrentIPSettings { get; }
        void ConfigureHubIPSettings(IPAddress staticIP, IPAddress staticMask, IPAddress gateway, bool dHCP);
        void ResetEthernet();
    }
}
