// Stand-in for the ds30 Loader library (a PIC bootloader library that no registry serves): writes a parsed
// hex file's program rows to the device's bootloader over the serial port. Own code, written from the
// firmware tool's calls. The bootloader's line protocol (the device stand-in in stubs/device answers it):
//   "HELLO <device name>" -> "OK";  per row "W <word address hex> <row bytes hex>" -> "OK";  "RUN" -> "OK".
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace ds30Loader
{
    public static class clsds30Loader
    {
        public delegate void WriteingDelegate(object sender, clsWriteingEventArgs e);

        public static event WriteingDelegate Writeing;

        /// <summary>Readies the library; path is the folder the program (and the library's files) run from.</summary>
        public static void Initialize(string path, ref bool ok)
        {
            ok = Directory.Exists(path);
        }

        public static void Write(clsDevice dev, clsHex hex, clsWriteSettings ws, int tabLevel, ref bool ok)
        {
            ok = false;
            if (!ws.writeProgram)
            {
                OnWrite(clsWriteingEventArgs.EventType.evtInformation, "Nothing to write", tabLevel);
                ok = true;
                return;
            }

            OnWrite(clsWriteingEventArgs.EventType.evtOperationStarted, "Writing " + dev.name + "...", tabLevel);
            bool progressShown = false;
            try
            {
                using (var port = new SerialPort(ws.portName, ws.baudRate))
                {
                    port.NewLine = "\n";
                    port.ReadTimeout = ws.timeout;
                    port.Open();
                    OnWrite(clsWriteingEventArgs.EventType.evtPort, "Opened " + ws.portName + " at " + ws.baudRate + " baud", tabLevel);

                    Ask(port, "HELLO " + dev.name, "the bootloader did not answer");
                    OnWrite(clsWriteingEventArgs.EventType.evtInformation, "Found the bootloader", tabLevel);

                    OnWrite(clsWriteingEventArgs.EventType.evtOperationStart, null, 0);
                    progressShown = true;
                    int done = 0;
                    foreach (var row in hex.ProgramRows)
                    {
                        var cmd = new StringBuilder("W ").Append(row.Key.ToString("X6")).Append(' ');
                        foreach (byte b in row.Value) cmd.Append(b.ToString("X2"));
                        Ask(port, cmd.ToString(), string.Format("writing the row at 0x{0:X6} failed", row.Key));
                        OnWrite(clsWriteingEventArgs.EventType.evtOperationProgress, null, ++done * 100 / hex.ProgramRows.Count);
                    }
                    OnWrite(clsWriteingEventArgs.EventType.evtOperationEnd, null, 0);
                    progressShown = false;

                    Ask(port, "RUN", "the bootloader did not start the firmware");
                    ok = true;
                    OnWrite(clsWriteingEventArgs.EventType.evtOperationSucceeded, "Wrote " + done + " rows", tabLevel);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                if (progressShown) OnWrite(clsWriteingEventArgs.EventType.evtOperationEnd, null, 0);
                OnWrite(clsWriteingEventArgs.EventType.evtError, "Write failed: " + ex.Message, tabLevel);
            }
        }

        // Sends one command line and reads one answer line; anything but "OK" (or no answer in time) fails.
        private static void Ask(SerialPort port, string command, string failure)
        {
            port.Write(command + "\n");
            string answer = port.ReadLine().Trim();
            if (answer != "OK")
            {
                throw new IOException(failure + " (" + answer + ")");
            }
        }

        private static void OnWrite(clsWriteingEventArgs.EventType type, string message, int tabLevel)
        {
            Writeing?.Invoke(null, new clsWriteingEventArgs(type, message, tabLevel));
        }
    }
}
