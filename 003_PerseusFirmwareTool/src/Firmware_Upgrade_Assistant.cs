/*
 * A Windows Forms dialog that upgrades a device's firmware over a serial port, using the
 * ds30Loader library to parse a hex file and write it. On load it fills the mode list, lists the
 * COM ports and, when the port passed to the constructor is present, probes the device type and
 * reads the installed firmware version; it also asks the version checker for the latest released
 * version. A hex file comes either from Auto Download (a HEAD check, then an asynchronous download
 * into the ApplicationData folder) or from Browse, and either path enables Upload Now and disables
 * both sources. Upload Now parses the file, sends a reboot command or asks for a manual power
 * cycle, drains the port and then hands the port to ds30Loader, whose events fill txtInfo and
 * progressBar. The field devtype, set by the Test probe or by the mode combo, picks the baud rates
 * and commands used throughout, and uploadInProgress keeps the form from closing mid-write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;

using Jalrobex;

namespace PerseusFirmwareTool
{
    public partial class Firmware_Upgrade_Assistant : Form
    {
        /// <summary>
        /// Device generations the tool tells apart, where G2 talks at 19200 baud with short
        /// "R..0000" commands and G3 at 115200 baud with bracketed "&lt;...&gt;" commands. The enum
        /// names double as the mode combo's item strings, which comboBoxMode_SelectedIndexChanged
        /// parses back with Enum.Parse, so renaming a member changes what the combo shows and
        /// parses.
        /// </summary>
        private enum PerseusType { Unknown, Perseus_G2, Perseus_G3 };

        /// <summary>
        /// True only while UploadNowBtn_Click runs its body, so that
        /// Firmware_Upgrade_Assistant_FormClosing can cancel a close during the write.
        /// </summary>
        bool uploadInProgress = false;
        /// <summary>
        /// Set when DownloadFileAsync has been started and cleared in the completion handler on
        /// either outcome. It is volatile because it is written from the download callback and read
        /// in AutoDownloadBtn_Click to refuse a second download.
        /// </summary>
        volatile bool fileIsDownloading = false;
        /// <summary>
        /// Picks which path UploadNowBtn_Click parses: hexFileDestPath when true, the text box when
        /// false. Browse sets it back to false, and a successful upload deletes the downloaded file
        /// when it is true.
        /// </summary>
        bool fileIsAutoDownloaded = false;
        /// <summary>
        /// Starts as Unknown, the enum default, until FindDeviceType or the mode combo sets it.
        /// Unknown leaves the connection panel visible and makes the upload ask for a manual power
        /// cycle.
        /// </summary>
        PerseusType devtype;
        /// <summary>
        /// Installed firmware version, compared with the web release and with the version parsed
        /// from a browsed file name. Until a probe succeeds it is new Version(), which is 0.0 and
        /// compares lower than any real release, so no "not newer" warning appears before a read.
        /// </summary>
        Version CurrentFirmwareVersion = new Version();
        /// <summary>
        /// Local path the auto-download writes to and the upload later reads: the ApplicationData
        /// folder plus the file name of the web path.
        /// </summary>
        string hexFileDestPath = string.Empty;
        /// <summary>
        /// URL of the hex file as reported by the version checker's out string.
        /// </summary>
        string hexFileSourcePath = string.Empty;
        /// <summary>
        /// File name only, used for the italic "(temporary location)/" text shown once the download
        /// finishes.
        /// </summary>
        string hexFileName = string.Empty;
        /// <summary>
        /// Version checker shared by the load-time lookup and the Auto Download lookup, both
        /// querying the "PerseusFirmware" key.
        /// </summary>
        NewVersionChecker NVC = new Jalrobex.NewVersionChecker();
        /// <summary>
        /// COM port name handed in by the caller, or empty. RefreshCOMPorts preselects it and
        /// probes it only when the system still lists a port of that name.
        /// </summary>
        readonly string baseComPort = string.Empty;

        #region Constructors

        /// <summary>
        /// Used when no port is known, so baseComPort stays empty and the user has to pick a port
        /// and press Test.
        /// </summary>
        public Firmware_Upgrade_Assistant()
        {
            CommonInitialize();
        }

        /// <summary>
        /// Used when the caller already knows the port. The assignment after CommonInitialize still
        /// takes effect before the probe, because the probe runs from the Load event, which fires
        /// only when the form is first shown.
        /// </summary>
        public Firmware_Upgrade_Assistant(string comPort)
        {
            CommonInitialize();
            this.baseComPort = comPort;
        }

        /// <summary>
        /// Shared constructor body: builds the designer controls, then subscribes to the loader's
        /// Writeing event so write progress reaches this form.
        /// </summary>
        private void CommonInitialize()
        {
            InitializeComponent();

            // Writeing is reached through the class name, so it is a static event; the handler is
            // attached once per form instance and is never removed in this class.
            ds30Loader.clsds30Loader.Writeing += new ds30Loader.clsds30Loader.WriteingDelegate(clsds30Loader_Writeing);
        }

        #endregion Constructors

        //Writeing event is being thrown by ds30 Loader library
        void clsds30Loader_Writeing(object sender, ds30Loader.clsWriteingEventArgs e)
        {
            // Maps each ds30Loader write event to the UI. Message events append a line to txtInfo,
            // while the start, progress and end events drive progressBar using e.tabLevel as its
            // value.
            switch (e.eventType)
            {
                case ds30Loader.clsWriteingEventArgs.EventType.evtOperationStarted:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;

                case ds30Loader.clsWriteingEventArgs.EventType.evtReady:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtPort:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtInformation:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtError:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtOperationStart:
                    // progressBar keeps the WinForms default range of 0 to 100, so tabLevel is
                    // used as a percentage here; a value outside that range would make the Value
                    // setter throw.
                    progressBar.Value = e.tabLevel;
                    progressBar.Visible = true;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtOperationProgress:
                    progressBar.Value = e.tabLevel;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtOperationEnd:
                    // Reset to 0 before hiding, so the next operation starts from an empty bar.
                    progressBar.Value = 0;
                    progressBar.Visible = false;
                    break;
                case ds30Loader.clsWriteingEventArgs.EventType.evtOperationSucceeded:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;
                default:
                    // Any event type not listed above still leaves a trace in the log box instead
                    // of being dropped.
                    txtInfo.Text += "Unknown download event" + Environment.NewLine;
                    break;
            }
        }

        /// <summary>
        /// Load sequence: fill the mode list, list ports and probe the preset port, show the
        /// connection panel if the device type is still unknown, then fetch the latest release
        /// version. An exception from any step offers the user a choice to close.
        /// </summary>
        private void Firmware_Upgrade_Assistant_Load(object sender, EventArgs e)
        {
            try
            {
                // The items are the enum names, in enum order, so index 0 is Unknown and
                // comboBoxMode_SelectedIndexChanged can parse the selected string back into a
                // PerseusType.
                this.comboBoxMode.Items.AddRange(new object[]{
                    Firmware_Upgrade_Assistant.PerseusType.Unknown.ToString(),
                    Firmware_Upgrade_Assistant.PerseusType.Perseus_G2.ToString(),
                    Firmware_Upgrade_Assistant.PerseusType.Perseus_G3.ToString(),
                });
                // Selecting index 0 raises SelectedIndexChanged, which sets devtype to Unknown
                // before any probe runs.
                this.comboBoxMode.SelectedIndex = 0;

                // May set devtype, the mode selection and the installed version if the
                // constructor's port is present. Probe failures are swallowed inside
                // RefreshCOMPorts, so they do not reach the catch below.
                this.RefreshCOMPorts();

                // The panel starts hidden in the designer and is shown only when the probe could
                // not name the device, so the user can choose the port and mode by hand.
                if (this.devtype == PerseusType.Unknown)
                {
                    this.panelConnectionSettings.Visible = true;
                }

                //Check the web server and find out what the latest firmware version is
                string outStr = string.Empty;
                Version ver;

                // Returns false when the lookup fails, in which case the label keeps its "- - - -
                // -" placeholder. The out string is not used here; Auto Download uses it as the
                // file URL.
                if (NVC.GetLatestVersionInfo("PerseusFirmware", out ver, out outStr))
                {
                    NewFirmLBL.Text = ver.ToString();
                }

                Thread.Sleep(100);
            }
            catch
            {
                // Choosing No closes the dialog from inside Load; choosing Yes leaves it open with
                // whatever state the load reached.
                if (MessageBox.Show("The program was unable to read a current firmware version from your device. It is likely that you have not selected the correct serial port or that you have a power/connection problem. It is recommended that you resolve this issue before continuing. Are you sure you want to continue?", "Unable to Connect", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    this.Close();
                }
            }

            //This is weird but if you make the window minimized and then refresh it (to force
            //re-draw) and then restore it back to normal, it will actually display the titlebar
            //properly - if you don't do this and just set the state to normal then you will not
            //actually see the titlebar.
            this.WindowState = FormWindowState.Minimized;
            // Together with the surrounding WindowState changes, this forces the redraw described
            // in the comment above.
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        private Version GetFirmwareVersion()
        {
            if (this.devtype == PerseusType.Perseus_G2)
            {
                Version ver = new Version("0.0.0.0");

                // Number of leading digits in the G2 reply that form the major part; a dot is
                // inserted after them.
                const int G2FirmwareResponseVersionLength = 3;

                using (SerialPort port = new SerialPort(this.comboBoxComPort.Text))
                {
                    try
                    {
                        // Framing is 8 data bits, no parity, one stop bit at 19200 baud. The 1000
                        // ms read timeout makes ReadLine throw TimeoutException when the device is
                        // silent, which the catch below ignores.
                        port.BaudRate = 19200;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 1000;
                        port.Open();
                        // Drops stale bytes, so the next ReadLine sees the reply to this query and
                        // not earlier output.
                        port.DiscardInBuffer();

                        // WriteLine appends the port's NewLine, which is "\n" by default, after
                        // the command.
                        port.WriteLine("RV0000");
                        string version = port.ReadLine().Split('=')[1];

                        //If we made it here then the version has successfully been read. Format it for parsing into a Version type.
                        if (version.Length > G2FirmwareResponseVersionLength)
                        {
                            // Worked example: a reply ending "=1234" gives "1234", four
                            // characters, which becomes "123.4" and then "123.4.0", parsed as
                            // major 123, minor 4, build 0. A reply of three characters or fewer
                            // skips this block and falls through to 0.0.0.0.
                            version = version.Insert(G2FirmwareResponseVersionLength, ".");
                            version += ".0";
                            ver = new Version(version);

                            return ver;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            else if (this.devtype == PerseusType.Perseus_G3)
            {
                using (SerialPort port = new SerialPort(this.comboBoxComPort.Text))
                {
                    try
                    {
                        // The G3 protocol runs at 115200 baud with the same framing and the same
                        // 1000 ms read timeout as the G2 branch.
                        port.BaudRate = 115200;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 1000;
                        port.Open();
                        port.DiscardInBuffer();

                        // Asks the device for its configuration, which arrives as several lines,
                        // one of which contains "Firmware".
                        port.WriteLine("<H123GETCFG>");

                        // The first line is read and then replaced in the loop, so it counts as
                        // the version line only when no more bytes are waiting after the 5 ms
                        // pause.
                        string response = port.ReadLine();

                        Thread.Sleep(5);
                        int haveARead = 0;
                        // Reads lines while bytes are buffered, stopping at the first line
                        // containing "Firmware", after more than 12 further reads, or when the
                        // buffer runs dry. In the last two cases response holds whatever line was
                        // read last.
                        while (port.BytesToRead > 0)
                        {
                            response = port.ReadLine();

                            if (response.Contains("Firmware"))
                            {
                                break;
                            }

                            Thread.Sleep(5);  //To make sure that the port is written to for multiple reads.

                            // haveARead is tested before it is incremented, so the loop stops
                            // after the fourteenth line read inside it if "Firmware" never
                            // appears.
                            if (haveARead++ > 12)
                            {
                                //We've tried 12 times and that firmware line has not shown up
                                break;
                            }
                        }

                        //Format it for parsing into a Version type.
                        string PerseusVerString = response.Split('=')[1] + ".0";
                        return new Version(PerseusVerString);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        //The device is either unplugged or it's not a Perseus
                    }
                }
            }

            // The failure result, also reached directly when devtype is Unknown.
            return new Version("0.0.0.0");
        }

        /// <summary>
        /// Two phases, each with its own try and cursor reset. The first queries the web release,
        /// records the URL and offers to stop if the device is already current; the second confirms
        /// the URL with a HEAD request and then starts an asynchronous download into
        /// ApplicationData. Completion is handled in webClient_DownloadFileCompleted.
        /// </summary>
        private void AutoDownloadBtn_Click(object sender, EventArgs e)
        {
            EventLogger.LogMessage("Attempting to auto-download new firmware hex file...", TraceLevel.Info);

            // Refuses a second download while one is running, because both downloads would write
            // to the same destination path.
            if (fileIsDownloading)
            {
                EventLogger.LogMessage("A file is already downloading...", TraceLevel.Info);
                MessageBox.Show("A file is currently downloading. Please wait for the download to complete.", "Please Wait");
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;

                //Check the web server and find out what the latest firmware version is
                string outStr = string.Empty;
                Version ver;

                // The out string carries the error text on failure; on success it carries the hex
                // file URL, stored below as hexFileSourcePath.
                if (!NVC.GetLatestVersionInfo("PerseusFirmware", out ver, out outStr))
                {
                    EventLogger.LogMessage("Unable to obtain most recent firmware from web server", TraceLevel.Error);
                    MessageBox.Show(outStr, "Unable to obtain most recent firmware from web server. Do you have an Internet connection?");
                    return;
                }

                EventLogger.LogMessage("Attempting to auto-download new firmware hex file...", TraceLevel.Info);
                // Everything after this point uses this URL, both for the HEAD check and for the
                // download itself.
                this.hexFileSourcePath = outStr;

                NewFirmLBL.Text = ver.ToString();
                EventLogger.LogMessage("Web server reported latest firmware version is: " + ver.ToString(), TraceLevel.Info);
                EventLogger.LogMessage("Web server reported path to hex file is: " + this.hexFileSourcePath, TraceLevel.Info);

                // Kept for the text box label shown once the download completes.
                this.hexFileName = Path.GetFileName(this.hexFileSourcePath);

                // Warns when the installed version is equal to or newer than the web release.
                // Answering No closes the whole dialog, not just this action, and the finally
                // block below still restores the cursor.
                if (CurrentFirmwareVersion.CompareTo(ver) >= 0)
                {
                    if (MessageBox.Show("The firmware you have currently installed is already the latest version. Are you sure you want to continue?", "Warning", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        this.Close();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogMessage("Firmware upgrade error: " + ex.ToString() + " " + ex.Message, TraceLevel.Error);
                MessageBox.Show("Firmware Version Check Error: " + ex.Message);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Example: a URL ending "/Perseus V1.2.3.hex" gives the destination
            // "<ApplicationData>\Perseus V1.2.3.hex", so an existing file of that name there is
            // overwritten.
            this.hexFileDestPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetFileName(this.hexFileSourcePath));
            // Set before the download finishes, so an upload started in the meantime would read
            // the destination path. UploadNowBtn stays disabled until the completion handler
            // enables it.
            this.fileIsAutoDownloaded = true;


            try
            {
                Cursor = Cursors.WaitCursor;
                EventLogger.LogMessage("Attempting to download hex file.", TraceLevel.Info);

                //Download the file asynchronously
                using (WebClient webClient = new WebClient())
                {
                    try
                    {
                        // The HEAD request checks that the file exists without downloading it. A
                        // non-OK status is turned into an exception so that it shares the catch
                        // below with network errors.
                        var request = WebRequest.Create(this.hexFileSourcePath);
                        request.Method = "HEAD";
                        request.Credentials = CredentialCache.DefaultCredentials;
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                // Thrown so that a non-OK status reaches the same "Download Not
                                // Found" handling as a failed request.
                                throw new ApplicationException();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogMessage(ex.ToString(), TraceLevel.Error);
                        MessageBox.Show("The auto-download file could not be found on the web server. Please contact Northwind Instruments technical support for the most recent hex file.",
                            "Download Not Found");
                        this.Close();
                        return;
                    }

                    //Events that will be fired when the download begins and ends
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                    webClient.DownloadFileAsync(new Uri(this.hexFileSourcePath), this.hexFileDestPath);
                }

                // Set only after the download has been started, so the early returns above leave
                // the flag false.
                this.fileIsDownloading = true;

                DownloadingLBL.Text = "Downloading...";
                DownloadingLBL.Visible = true;
                DownloadProgBar.Visible = true;
            }
            catch (Exception er)
            {
                MessageBox.Show("Firmware Auto-Download Error: " + er.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The percentage from WebClient is in the 0 to 100 range that matches DownloadProgBar's
        /// default range.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs once per download. On error or cancellation it clears the busy flag and reports; on
        /// success it labels the file as temporary, clears the flag, enables Upload Now and
        /// disables both file sources.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Either condition counts as failure: e.Error is null for a cancellation, so the
            // message falls back to "cancelled".
            if (e.Error != null || e.Cancelled)
            {
                this.fileIsDownloading = false;
                DownloadingLBL.Text = "Download Failed!";
                MessageBox.Show("Firmware Auto-Download Error: " + (e.Error != null ? e.Error.Message : "cancelled"));
                return;
            }

            // The real location is hexFileDestPath; the text box shows a placeholder only, which
            // is why the upload reads the path from the field when fileIsAutoDownloaded is set.
            // The non-empty text is also what passes the empty-path check in UploadNowBtn_Click.
            HexFilePathTB.Text = "(temporary location)/" + this.hexFileName;

            HexFilePathTB.Font = new Font(this.Font, FontStyle.Italic); 

            this.fileIsDownloading = false;
                         
            DownloadingLBL.Text = "Download Complete!";

            // Locking out both sources keeps the selected file fixed until the dialog is reopened.
            UploadNowBtn.Enabled = true;
            BrowseBtn.Enabled = false;
            AutoDownloadBtn.Enabled = false;

            Thread.Sleep(500);
        }

        /// <summary>
        /// Upload sequence: check that a file is chosen, initialise ds30Loader, look up the target
        /// device, parse the hex file, build the write settings from the port and the timeout, put
        /// the device into its bootloader, drain the port, write, and on success delete any
        /// downloaded file. Every early return still passes through the finally block that clears
        /// uploadInProgress.
        /// </summary>
        private void UploadNowBtn_Click(object sender, EventArgs e)
        {
            // Set first so FormClosing refuses a close even during the parse and the reboot wait.
            uploadInProgress = true;

            // The text box is filled only by Browse or by a finished auto-download, so an empty
            // box means no file was chosen.
            if (this.HexFilePathTB.Text.Length == 0)
            {
                MessageBox.Show("You must select the path to the desired Hex file in order to perform upload.", "File Path Error");
                uploadInProgress = false;
                return;
            }

            bool success = false;

            try
            {
                Cursor = Cursors.WaitCursor;

                // Directory of the running executable, passed to ds30Loader.Initialize.
                string path = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                //This function must be called once to Initialize the ds30 Loader library
                bool ok = false;
                // Called on every click, not just the first; ok reports success through the ref
                // parameter.
                ds30Loader.clsds30Loader.Initialize(path, ref ok);
                if (ok == false)
                {
                    MessageBox.Show("Failed to initialize ds30 Loader.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Cursor = Cursors.Default;
                    return;
                }

                // Device definition looked up by name in the loader's database. Parse and write
                // both use it, so a null result stops the upload before anything reaches the port.
                ds30Loader.clsDevice dev = ds30Loader.clsDeviceDb.DeviceGet("PIC24HJ128GP204");
                if (dev == null)
                {
                    MessageBox.Show("Unknown device, write aborted.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Cursor = Cursors.Default;
                    return;
                }

                // Auto-downloaded files are read from the real destination path, because the text
                // box then holds only the "(temporary location)" placeholder.
                var objHex = this.fileIsAutoDownloaded ? new ds30Loader.clsHex(this.hexFileDestPath) : new ds30Loader.clsHex(this.HexFilePathTB.Text);

                bool hexOK = false;
                ds30Loader.clsParseSettings ps = new ds30Loader.clsParseSettings();

                //Events fired while parsing the hex file
                objHex.HexFileValidate += new ds30Loader.clsHex.HexFileValidateDelegate(objHex_HexFileValidate);
                objHex.HexFileParse += new ds30Loader.clsHex.HexFileParseDelegate(objHex_HexFileParse);


                ps.device = dev;
                // Parsing raises the validate and parse events subscribed above, which write their
                // progress to txtInfo, and reports success through hexOK.
                objHex.ParseHexFile(ps, false, 0, ref hexOK);
                if (hexOK == false)
                {
                    MessageBox.Show("Parse of hex file failed, write process aborted.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Cursor = Cursors.Default;
                    return;
                }

                bool writeOK = false;

                ds30Loader.clsWriteSettings ws = new ds30Loader.clsWriteSettings();
                ws.portName = this.comboBoxComPort.Text;
                ws.writeProgram = true;
                ws.baudRate = 115200;
                int initialBaudRate = 115200;

                // Maps the combo text to milliseconds. Unlisted text, including anything typed
                // into the editable combo, falls to the default case and gets 10000.
                switch (this.TimeoutCB.Text)
                {
                    case "10 Sec":
                    default:
                        ws.timeout = 10000;
                        break;
                    case "30 Sec":
                        ws.timeout = 30000;
                        break;
                    case "60 Sec":
                        ws.timeout = 60000;
                        break;
                }

                // With an unknown type no reboot command can be chosen, so the user is told to
                // power cycle the device within the timeout; the port is still opened below at
                // 115200 baud.
                if (this.devtype == PerseusType.Unknown)
                {
                    MessageBox.Show("This tool was unable to connect to your Perseus. You may still be able to update, however you will need to manually power cycle the device. Unplug your Perseus, press OK and then reconnect the power cord before the timeout ends.", "Bootloader", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    txtInfo.Text += "Waiting for device power cycle..." + Environment.NewLine;
                }
                else
                {
                    MessageBox.Show("This tool was able to connect to your Perseus. When you press OK your Perseus should reboot and automatically update.", "Bootloader", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // G2 firmware listens at 19200 baud, so the reboot command is sent at that rate
                // before switching to 115200 for the bootloader.
                if (this.devtype == PerseusType.Perseus_G2)
                {
                    initialBaudRate = 19200;
                }
                using (SerialPort port = new SerialPort(ws.portName, initialBaudRate))
                {
                    port.Open();

                    if (this.devtype == PerseusType.Perseus_G2)
                    {
                        // The busy-wait on BytesToWrite makes sure the whole command has left the
                        // driver before the buffers are discarded and the baud rate is changed.
                        port.Write("RB0000");
                        while (port.BytesToWrite != 0) ;

                        Thread.Sleep(10);
                        port.DiscardInBuffer();
                        // After the switch the port listens at the bootloader's rate for its first
                        // bytes.
                        port.BaudRate = 115200;
                    }
                    else
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        if (port.BytesToRead > 0) port.ReadExisting(); //Just to make sure the read buffer is empty (Mono's ReadExisting waits when it is)
                        port.Write("<H123REBOOT>"); //Written after the buffers are emptied: emptying the output buffer after it could drop the command

                    }

                    // Waits for the first byte from the rebooting device, up to ws.timeout minus
                    // 2000 ms; a 10 s setting gives 8000 ms. On the first byte it sleeps one more
                    // second to let the rest arrive, and on timeout it simply falls through.
                    DateTime start = DateTime.UtcNow;
                    while (DateTime.UtcNow.Subtract(start).TotalMilliseconds < ws.timeout - 2000)
                    {
                        if (port.BytesToRead > 0)
                        {
                            Thread.Sleep(1000);
                            break;
                        }
                    }

                    // Whatever arrived during the reboot is read and discarded, and the port is
                    // closed, because ds30Loader.Write opens the port by name itself.
                    EventLogger.LogMessage("Bootloader discarding " + port.BytesToRead + " bytes of junk before bootload", TraceLevel.Info);
                    if (port.BytesToRead > 0) port.ReadExisting();
                    port.DiscardInBuffer();
                    port.Close();
                }

                // The write reports its progress through the static Writeing event handled by
                // clsds30Loader_Writeing; writeOK reports the result.
                ds30Loader.clsds30Loader.Write(dev, objHex, ws, 0, ref writeOK);
                if (writeOK == false)
                {
                    MessageBox.Show("Write failed. This may be because the device failed to power cycle. Even if you are unable to connect to your device you may still be able to update if you try again. Once the upload is complete a Factory Reset may be needed.", "Write failure", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    
                    Cursor = Cursors.Default;
                    success = false;
                    return;
                }

                // Set before the cleanup so that a failure to delete the temporary file does not
                // turn a finished write into a failure.
                success = true;

                //Remove the file if it was autodownloaded so if the user uses the Browse
                //button, in the future, they will not select the old file by accident.
                if (this.fileIsAutoDownloaded)
                {
                    try
                    {
                        File.Delete(this.hexFileDestPath);
                        txtInfo.Text += "Temporary hex file removed" + Environment.NewLine;
                    }
                    catch { }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("An error occurred during firmware upload. Even if you are unable to connect to your device you may still be able to update if you try again." + Environment.NewLine + "Error Message: " + er.Message); 
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so closing is
                // allowed again.
                uploadInProgress = false;

                Cursor = Cursors.Default;
            }
            // The success message is shown after the finally block, when the cursor has already
            // been restored.
            if (success)
            {
                MessageBox.Show("The device firmware has been successfully upgraded!", "Upload Complete");
            }
        }

        /// <summary>
        /// Turns hex parse events into log lines. On success it adds a summary of program words,
        /// rows, EEPROM words and configuration words, read from the clsHex instance that raised
        /// the event.
        /// </summary>
        private void objHex_HexFileParse(object sender, ds30Loader.clsHexFileParseEventArgs e)
        {
            // The cast assumes the handler is attached only to a clsHex object, as
            // UploadNowBtn_Click does.
            ds30Loader.clsHex hex = (ds30Loader.clsHex)sender;

            //Select what message should be displayed depending on the event type
            switch (e.eventType)
            {
                case ds30Loader.clsHexFileParseEventArgs.EventType.evtStart:
                    txtInfo.Text += "Parsing hex-file..." + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileParseEventArgs.EventType.evtVerbose:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileParseEventArgs.EventType.evtWarning:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileParseEventArgs.EventType.evtError:
                    txtInfo.Text += "Parsing of hex-file failed" + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileParseEventArgs.EventType.evtSucceeded:
                    txtInfo.Text += "Hex-file successfully parsed" + Environment.NewLine;
                    txtInfo.Text += Environment.NewLine;
                    //Print a summary of words used and free bytes if available
                    txtInfo.Text += hex.progWordsUsed.ToString()
                                    + " program words found in " + hex.progRowsUsed.ToString()
                                    + " rows " + Environment.NewLine;

                    txtInfo.Text += hex.eeWordsUsed.ToString()
                                 + " EEprom words found " + Environment.NewLine;

                    txtInfo.Text += hex.configWordsUsed.ToString()
                                 + " Configuration words found " + Environment.NewLine;
                    break;
                default:
                    txtInfo.Text += "Unknown hex parse event" + Environment.NewLine;
                    break;
            }
        }

        /// <summary>
        /// Logs the validation stage of the hex parse, where the start and verbose events add lines
        /// and success adds "OK".
        /// </summary>
        private void objHex_HexFileValidate(object sender, ds30Loader.clsHexFileValidateEventArgs e)
        {
            switch (e.eventType)
            {
                case ds30Loader.clsHexFileValidateEventArgs.EventType.evtStart:
                    txtInfo.Text += "Validating hex-file..." + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileValidateEventArgs.EventType.evtVerbose:
                    txtInfo.Text += e.message + Environment.NewLine;
                    break;

                case ds30Loader.clsHexFileValidateEventArgs.EventType.evtSucceeded:
                    // No line break is added here, so the next logged line starts right after
                    // "OK".
                    txtInfo.Text += "OK";
                    break;
                default:
                    txtInfo.Text += "Unknown hex validate event" + Environment.NewLine;
                    break;
            }
        }

        /// <summary>
        /// Setting e.Cancel keeps the form open while uploadInProgress is set. This covers the
        /// Close button, the title bar and the Close calls made elsewhere in this class.
        /// </summary>
        private void Firmware_Upgrade_Assistant_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.uploadInProgress)
            {
                MessageBox.Show("A firmware upload is currently in progress. Terminating the upload now could cause damage to the device. Please wait until the upload is complete.", "Upload in Progress");
                e.Cancel = true;
            }
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the user pick a local hex file. It tries to read a version from a name like
        /// "Perseus V1.2.3.hex", warns when the name does not fit that pattern or the version is
        /// not newer than the installed one, then saves the folder, fills the path box and locks
        /// the file sources.
        /// </summary>
        private void BrowseBtn_Click(object sender, EventArgs e)
        {
            //Allow them to browse for a hex file and store the path in the text box

            string initDir = PerseusFirmwareTool.Properties.Settings.Default.DefaultHexDir;
            // Falls back to the desktop when the saved folder no longer exists, or was never set.
            if (!Directory.Exists(initDir))
            {
                initDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            }        

            bool fileError = false;

            OpenFileDialog diag = new OpenFileDialog();
            diag.Title = "Select a Hex File for Upload";
            diag.Filter = "Hex File|*.hex";
            diag.DefaultExt = ".hex";
            diag.InitialDirectory = initDir;
            diag.Multiselect = false;

            if (diag.ShowDialog() == DialogResult.OK)
            {
                #region File name verification

                // The version is read from the file name only; the contents of the file are not
                // checked here.
                string strVer = (Path.GetFileNameWithoutExtension(diag.FileName));

                //Lets see if we can parse the version number out of the filename
                int startIndex = strVer.LastIndexOf('V');

                // Index 0 counts as an error as well as -1 (no 'V' at all), so a name that starts
                // with 'V' is rejected.
                fileError = (startIndex > 0) ? false : true;

                // Example: "Perseus V1.2.3" has its last 'V' at index 8, leaving "1.2.3", three
                // parts, so fileError stays false. With no 'V' the index is -1 and Substring(0)
                // keeps the whole name, but fileError is already true.
                strVer = strVer.Substring(startIndex + 1);

                //If it is still having trouble parsing it then give them a warning
                if (strVer.Split('.').Length != 3)
                {
                    fileError = true;
                }

                #endregion

                if (fileError)
                {
                    if (MessageBox.Show("The hex file you selected is not recognized as an acceptable Perseus file because it does not have the expected filename format (Perseus Vn.n.n.hex). Do you still want to continue with the upload?",
                        "Bad Filename", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                else
                {
                    try
                    {
                        Version newVersion = new Version(strVer + ".0");
                        //Only open it if it is a newer version

                        if (this.CurrentFirmwareVersion.CompareTo(newVersion) >= 0)
                        {
                            if (MessageBox.Show("The version number of the file you selected is not newer than the version " +
                                "currently running. Do you still want to continue with the upload?", "Older Version Selected",
                                MessageBoxButtons.YesNo) != DialogResult.Yes)
                            {
                                return;
                            }
                        }

                    }
                    catch
                    {
                        if (MessageBox.Show("The hex file you selected is not recognized as an acceptable Perseus file because it does not have the expected filename format (Perseus Vn.n.n.hex). Do you still want to continue with the upload?",
                              "Bad Filename", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }


                // Only reached when the user accepted or no warning was needed. The folder is
                // saved so the next Browse opens there.
                var fi = new FileInfo(diag.FileName);
                Properties.Settings.Default.DefaultHexDir = fi.DirectoryName;
                Properties.Settings.Default.Save();

                HexFilePathTB.Text = diag.FileName;
                diag.Dispose();
                UploadNowBtn.Enabled = true;
                BrowseBtn.Enabled = false;
                AutoDownloadBtn.Enabled = false;

                // Switches the upload back to reading the path in the text box.
                this.fileIsAutoDownloaded = false;
            }
        }

        /// <summary>
        /// Moving the caret to the end and scrolling to it keeps the newest log line in view after
        /// each append.
        /// </summary>
        private void txtInfo_TextChanged(object sender, EventArgs e)
        {
            //This makes the textbox always automatically scroll to the bottom
            txtInfo.SelectionStart = txtInfo.Text.Length;
            txtInfo.ScrollToCaret();
        }

        /// <summary>
        /// After confirmation, sends two reset commands at 115200 baud. After each command it waits
        /// for a reply, drains the port, and pauses between the two; on success it closes the
        /// dialog.
        /// </summary>
        private void FactoryReset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will reset your device back to the factory defaults. Are you sure you wish to continue?", "Factory Reset", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                bool success = false;

                try
                {
                    this.UseWaitCursor = true;

                    // A fresh settings object is used only for the port name and baud rate here;
                    // its timeout is left at whatever the ds30Loader type sets by default, and it
                    // bounds both waits below.
                    ds30Loader.clsWriteSettings ws = new ds30Loader.clsWriteSettings();
                    ws.portName = this.comboBoxComPort.Text;
                    ws.writeProgram = true;
                    ws.baudRate = 115200;
                    
                    // No device type check is made, so the G3-style bracketed commands are sent at
                    // 115200 baud whatever devtype holds.
                    using (SerialPort port = new SerialPort(ws.portName, ws.baudRate))
                    {
                        port.Open();

                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        if (port.BytesToRead > 0) port.ReadExisting(); //Just to make sure the read buffer is empty (Mono's ReadExisting waits when it is)

                        // The clock starts before the write, so the wait window includes the time
                        // spent sending the command.
                        DateTime start = DateTime.UtcNow;
                        port.Write("<R123RESETR>");
                        while (DateTime.UtcNow.Subtract(start).TotalMilliseconds < ws.timeout - 2000)
                        {
                            if (port.BytesToRead > 0)
                            {
                                Thread.Sleep(1000);
                                break;
                            }
                        }

                        // Reads and discards the first reply, so it cannot be mistaken for a reply
                        // to the second command.
                        if (port.BytesToRead > 0) port.ReadExisting();
                        port.DiscardInBuffer();
                        if (port.BytesToRead > 0) port.ReadExisting();

                        // The 2000 ms sleep counts toward the second wait window, because start is
                        // taken before it.
                        start = DateTime.UtcNow;
                        Thread.Sleep(2000);
                        
                        // Second reset command, sent once the first reply has been drained.
                        port.Write("<H123RESETH>");                        
                        while (DateTime.UtcNow.Subtract(start).TotalMilliseconds < ws.timeout - 2000)
                        {
                            if (port.BytesToRead > 0)
                            {
                                Thread.Sleep(1000);
                                break;
                            }
                        }

                        if (port.BytesToRead > 0) port.ReadExisting();
                        port.DiscardInBuffer();
                        if (port.BytesToRead > 0) port.ReadExisting();

                        port.Close();
                    }

                    success = true;
                }
                catch (Exception er)
                {
                    MessageBox.Show("An error occurred during the factory reset." + Environment.NewLine + "Error Message: " + er.Message, "Factory Reset Error");
                }
                finally
                {
                    this.UseWaitCursor = false;
                    if (success)
                    {
                        MessageBox.Show("Reset complete.");
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user re-scan ports after plugging the device in; a preset port is probed again
        /// if it reappears.
        /// </summary>
        private void buttonRefreshComPorts_Click(object sender, EventArgs e)
        {
            RefreshCOMPorts();
        }

        private void RefreshCOMPorts()
        {
            this.comboBoxComPort.Items.Clear();

            string[] comPortsInstalled = SerialPort.GetPortNames();

            this.comboBoxComPort.Items.AddRange(comPortsInstalled);

            // An empty baseComPort never matches a real port name, so the parameterless
            // constructor never triggers an automatic probe.
            if (this.comboBoxComPort.Items.Contains(this.baseComPort))
            {
                this.comboBoxComPort.SelectedIndex = this.comboBoxComPort.Items.IndexOf(this.baseComPort);

                //If this fails, the user can manually select the mode
                try
                {
                    this.FindDeviceType();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The Test button probes the port currently selected; unlike the automatic probe, errors
        /// are shown to the user.
        /// </summary>
        private void buttonFindMode_Click(object sender, EventArgs e)
        {
            try
            {
                this.FindDeviceType();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to find the device type." + Environment.NewLine + Environment.NewLine + "Error Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Called both for user choices and for the SelectedIndex assignments in the load and probe
        /// code. A selection of -1 (no item) makes the cast yield null and Enum.Parse throw.
        /// </summary>
        private void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            //The mode the user chose (or the test found) is the device type the upload uses
            this.devtype = (PerseusType)Enum.Parse(typeof(PerseusType), (string)this.comboBoxMode.SelectedItem);
        }

        /// <summary>
        /// Order matters: the type is detected first, its selection updates devtype through the
        /// combo event, and only then is the version read, because GetFirmwareVersion picks its
        /// protocol from devtype.
        /// </summary>
        private void FindDeviceType()
        {
            // Assigned directly as well, so devtype is correct even if the combo index does not
            // change and no selection event fires.
            this.devtype = DeterminePerseusType(this.comboBoxComPort.Text);

            this.comboBoxMode.Enabled = true;
            this.comboBoxMode.SelectedIndex = this.comboBoxMode.Items.IndexOf(this.devtype.ToString());

            this.CurrentFirmwareVersion = this.GetFirmwareVersion();
            this.CurrentFirmLBL.Text = this.CurrentFirmwareVersion.ToString();
        }

        /// <summary>
        /// Returns Unknown for a null or empty name or for a port the system does not list;
        /// otherwise it probes the port.
        /// </summary>
        private static PerseusType DeterminePerseusType(string connectionString)
        {
            if (connectionString == null || connectionString == string.Empty)
            {
                return PerseusType.Unknown;
            }

            // The port list is checked before opening, so the probe never tries a name the system
            // does not report.
            if (SerialPort.GetPortNames().Contains(connectionString))
            {
                return FindPerseusTypeFromSerialPort(connectionString);
            }

            return PerseusType.Unknown;
        }

        /// <summary>
        /// Probes G3 first, at 115200 baud with a config request whose reply must contain "!23",
        /// then G2 at 19200 baud with a query whose reply must contain "3". A G3 read timeout falls
        /// through to the G2 probe, but other exceptions from the G3 attempt reach the caller.
        /// </summary>
        private static PerseusType FindPerseusTypeFromSerialPort(string comPort)
        {
            //Try G3 first
            using (SerialPort port = new SerialPort(comPort))
            {
                string response;
                try
                {
                    port.BaudRate = 115200;
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.StopBits = StopBits.One;
                    port.ReadTimeout = 1000;
                    port.Open();
                    port.DiscardInBuffer();

                    port.WriteLine("<H123GETCFG>");
                    response = port.ReadLine();

                    // A reply without the marker, like a timeout, falls through to the G2 probe on
                    // a fresh port object.
                    if (response.Contains("!23"))
                    {
                        return PerseusType.Perseus_G3;
                    }
                }
                catch (TimeoutException)
                {
                }
            }

            //Try a G2
            using (SerialPort port = new SerialPort(comPort))
            {
                try
                {
                    port.BaudRate = 19200;
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.StopBits = StopBits.One;
                    port.ReadTimeout = 1000;
                    port.Open();
                    port.DiscardInBuffer();

                    // Any reply containing the character "3" counts as a G2. Any exception,
                    // including a timeout, gives Unknown.
                    port.WriteLine("RQ0000");
                    string response = port.ReadLine();

                    //If we made it here then the device is connected and it's a Perseus Mount
                    return response.Contains("3") ? PerseusType.Perseus_G2 : PerseusType.Unknown;
                }
                catch
                {
                    // All exceptions are caught here, unlike in the G3 attempt, so a failed G2
                    // probe never reaches the caller.
                    return PerseusType.Unknown;
                }
            }
        }

    }
}
