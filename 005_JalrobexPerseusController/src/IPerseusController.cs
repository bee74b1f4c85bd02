using System.Net;

namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// The controller that the ASCOM server holds: the driver for the stored connection string,
    /// the four ports and the offsets last applied.
    /// </summary>
    public interface IPerseusController
    {
        IPerseus myPerseus { get; }
        void Reload();
        string ConnectionString { get; set; }
        Port Port1 { get; set; }
        Port Port2 { get; set; }
        Port Port3 { get; set; }
        Port Port4 { get; set; }
        Port CurrentPort { get; }
        double LastRAOffset { get; set; }
        double LastDecOffset { get; set; }
        int LastFocuserOffset { get; set; }
        ConnectionMethods ConnectionMethod { get; set; }
        string COMPort { get; set; }
        IPAddress IP { get; set; }
    }
}
