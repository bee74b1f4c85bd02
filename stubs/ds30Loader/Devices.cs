// Stand-in for the ds30 Loader library (a PIC bootloader library that no registry serves): the device
// database and the settings the firmware tool hands to the parser and the writer. Own code, written from
// the tool's calls.
using System;
using System.Collections.Generic;

namespace ds30Loader
{
    /// <summary>A PIC's memory layout, in program-counter (word) addresses.</summary>
    public class clsDevice
    {
        public string name;
        public int progWords;          // program memory, words
        public int rowWords;           // words written per row
        public int configStart;        // configuration words' address range
        public int configEnd;
        public int eeWords;            // EEPROM words (none on the PIC24H)
    }

    public static class clsDeviceDb
    {
        private static readonly Dictionary<string, clsDevice> devices = new Dictionary<string, clsDevice>(StringComparer.OrdinalIgnoreCase)
        {
            { "PIC24HJ128GP204", new clsDevice { name = "PIC24HJ128GP204", progWords = 0x15800, rowWords = 128, configStart = 0xF80000, configEnd = 0xF80017 } },
        };

        public static clsDevice DeviceGet(string name)
        {
            clsDevice dev;
            return devices.TryGetValue(name ?? string.Empty, out dev) ? dev : null;
        }
    }

    public class clsParseSettings
    {
        public clsDevice device;
    }

    public class clsWriteSettings
    {
        public string portName = string.Empty;
        public int baudRate = 115200;
        public bool writeProgram;
        public int timeout = 10000;    // ms to wait for each answer of the bootloader
    }
}
