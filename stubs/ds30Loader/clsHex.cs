// Stand-in for the ds30 Loader library (a PIC bootloader library that no registry serves): an Intel HEX
// file parsed for a PIC24. Own code, written from the firmware tool's calls.
// A PIC24 hex file holds each 24-bit instruction as 4 bytes at byte address = 2 x word address, so 4 hex
// bytes are 2 program words; configuration words take 4 bytes each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ds30Loader
{
    public class clsHex
    {
        public delegate void HexFileParseDelegate(object sender, clsHexFileParseEventArgs e);
        public delegate void HexFileValidateDelegate(object sender, clsHexFileValidateEventArgs e);

        public event HexFileParseDelegate HexFileParse;
        public event HexFileValidateDelegate HexFileValidate;

        private readonly string path;

        public clsHex(string path)
        {
            this.path = path;
        }

        public int progWordsUsed { get; private set; }
        public int progRowsUsed { get; private set; }
        public int eeWordsUsed { get; private set; }
        public int configWordsUsed { get; private set; }

        /// <summary>The program rows to write: row start (word address) -> the row's hex bytes (unused bytes 0xFF).</summary>
        internal SortedDictionary<int, byte[]> ProgramRows { get; } = new SortedDictionary<int, byte[]>();

        public void ParseHexFile(clsParseSettings ps, bool verbose, int tabLevel, ref bool ok)
        {
            ok = false;
            OnParse(clsHexFileParseEventArgs.EventType.evtStart, "Parsing " + path);
            var bytes = new SortedDictionary<int, byte>();   // hex byte address -> byte
            try
            {
                int baseAddress = 0, lineNo = 0;
                bool eof = false;
                foreach (string raw in File.ReadAllLines(path))
                {
                    lineNo++;
                    string line = raw.Trim();
                    if (line.Length == 0) continue;
                    if (eof) throw new FormatException("line " + lineNo + ": data after the end-of-file record");
                    if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0) throw new FormatException("line " + lineNo + ": not an Intel HEX record");
                    var rec = new byte[(line.Length - 1) / 2];
                    for (int i = 0; i < rec.Length; i++) rec[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);
                    int count = rec[0], sum = 0;
                    if (rec.Length != count + 5) throw new FormatException("line " + lineNo + ": length does not match the byte count");
                    foreach (byte b in rec) sum += b;
                    if ((sum & 0xFF) != 0) throw new FormatException("line " + lineNo + ": checksum error");
                    int offset = (rec[1] << 8) | rec[2];
                    switch (rec[3])
                    {
                        case 0x00:
                            for (int i = 0; i < count; i++) bytes[baseAddress + offset + i] = rec[4 + i];
                            if (verbose) OnParse(clsHexFileParseEventArgs.EventType.evtVerbose, string.Format("{0} bytes at 0x{1:X6}", count, baseAddress + offset));
                            break;
                        case 0x01: eof = true; break;
                        case 0x02: baseAddress = ((rec[4] << 8) | rec[5]) << 4; break;
                        case 0x04: baseAddress = ((rec[4] << 8) | rec[5]) << 16; break;
                        case 0x03:
                        case 0x05: break;   // start addresses mean nothing to a PIC
                        default: throw new FormatException("line " + lineNo + ": unknown record type " + rec[3]);
                    }
                }
                if (!eof) throw new FormatException("no end-of-file record");
            }
            catch (Exception ex) when (ex is FormatException || ex is IOException || ex is UnauthorizedAccessException)
            {
                OnParse(clsHexFileParseEventArgs.EventType.evtError, ex.Message);
                return;
            }

            clsDevice dev = ps.device;
            int rowBytes = dev.rowWords * 2, configBytes = 0, progBytes = 0;
            ProgramRows.Clear();
            OnValidate(clsHexFileValidateEventArgs.EventType.evtStart, null);
            foreach (var kv in bytes)
            {
                int word = kv.Key / 2;
                if (word < dev.progWords)
                {
                    progBytes++;
                    int rowStart = kv.Key - kv.Key % rowBytes;
                    byte[] row;
                    if (!ProgramRows.TryGetValue(rowStart / 2, out row))
                    {
                        row = new byte[rowBytes];
                        for (int i = 0; i < row.Length; i++) row[i] = 0xFF;
                        ProgramRows[rowStart / 2] = row;
                    }
                    row[kv.Key - rowStart] = kv.Value;
                }
                else if (word >= dev.configStart && word <= dev.configEnd)
                {
                    configBytes++;
                }
                else
                {
                    OnValidate(clsHexFileValidateEventArgs.EventType.evtVerbose, string.Format("Address 0x{0:X6} lies outside the memory of the {1}", word, dev.name));
                    OnParse(clsHexFileParseEventArgs.EventType.evtError, "address outside the device's memory");
                    return;
                }
            }
            OnValidate(clsHexFileValidateEventArgs.EventType.evtSucceeded, null);

            progWordsUsed = (progBytes + 1) / 2;
            progRowsUsed = ProgramRows.Count;
            eeWordsUsed = 0;
            configWordsUsed = (configBytes + 3) / 4;
            ok = true;
            OnParse(clsHexFileParseEventArgs.EventType.evtSucceeded, null);
        }

        private void OnParse(clsHexFileParseEventArgs.EventType type, string message)
        {
            HexFileParse?.Invoke(this, new clsHexFileParseEventArgs(type, message));
        }

        private void OnValidate(clsHexFileValidateEventArgs.EventType type, string message)
        {
            HexFileValidate?.Invoke(this, new clsHexFileValidateEventArgs(type, message));
        }
    }
}
