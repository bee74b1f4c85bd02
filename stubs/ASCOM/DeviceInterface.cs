// Stand-in for the ASCOM Platform's ASCOM.DeviceInterface, which no registry serves: the Switch
// interface (version 2) as the Perseus driver implements it.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    /// <summary>
    /// Unlike the ASCOM Platform's ISwitchV2, this declaration carries no COM attributes such as
    /// Guid or ComVisible.
    /// </summary>
    public interface ISwitchV2
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        string Action(string ActionName, string ActionParameters);
        void CommandBlind(string Command, bool Raw = false);
        bool CommandBool(string Command, bool Raw = false);
        string CommandString(string Command, bool Raw = false);
        void SetupDialog();
        void Dispose();
        short MaxSwitch { get; }
        string GetSwitchName(short id);
        void SetSwitchName(short id, string name);
        string GetSwitchDescription(short id);
        bool CanWrite(short id);
        bool GetSwitch(short id);
        void SetSwitch(short id, bool state);
        double GetSwitchValue(short id);
        void SetSwitchValue(short id, double value);
        double MinSwitchValue(short id);
        double MaxSwitchValue(short id);
        double SwitchStep(short id);
    }
}
