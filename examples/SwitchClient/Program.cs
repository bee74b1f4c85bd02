using System;
using System.Globalization;

namespace SwitchClient
{
    /// <summary>
    /// An example ASCOM client of the Perseus Switch (switch id 0). It reads one call per line from
    /// standard input and prints what comes back, or the exception's type and message:
    ///   Connected [true|false]     SetSwitchValue n     GetSwitchValue     GetSwitchName
    ///   Action NAME [PARAMETERS]   SetupDialog
    /// In PARAMETERS, \n stands for a line break (ConfigureHubIPSettings takes several lines).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var perseus = new ASCOM.DriverAccess.Switch("ASCOM.PerseusServer.Switch");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string call = words[0], argument = words.Length > 1 ? words[1].Trim() : string.Empty;
                if (call.Length == 0 || call.StartsWith("#")) continue;
                try
                {
                    Console.WriteLine(Call(perseus, call, argument));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().FullName + ": " + e.Message);
                }
            }
            perseus.Connected = false;
            perseus.Dispose();
        }

        private static object Call(ASCOM.DriverAccess.Switch perseus, string call, string argument)
        {
            switch (call)
            {
                case "Connected":
                    if (argument.Length > 0) perseus.Connected = bool.Parse(argument);
                    return perseus.Connected;
                case "SetSwitchValue":
                    perseus.SetSwitchValue(0, double.Parse(argument, CultureInfo.InvariantCulture));
                    return "OK";
                case "GetSwitchValue":
                    return perseus.GetSwitchValue(0);
                case "GetSwitchName":
                    return perseus.GetSwitchName(0);
                case "Action":
                    string[] action = argument.Split(new[] { ' ' }, 2);
                    return "\"" + perseus.Action(action[0], action.Length > 1 ? action[1].Replace("\\n", "\n") : string.Empty) + "\"";
                case "SetupDialog":
                    perseus.SetupDialog();
                    return "OK";
                default:
                    return "Unknown call: " + call;
            }
        }
    }
}
