namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// The Unknown… values come from identifying a connection string, the others from a driver.
    /// </summary>
    public enum PerseusTypes
    {
        Unknown,
        Unknown2in1,
        Unknown3in1,
        PerseusG2,
        G3
    }
}
