using System;
using System.Configuration;
using System.Net;

namespace Jalrobex
{
    /// <summary>
    /// Asks the update server for the newest version of a product. The server's address is the appSettings
    /// key "UpdateServer" of the program's configuration (e.g. PerseusFirmwareTool.exe.config). The server
    /// keeps one record per product, "&lt;product&gt;.txt", with the lines "version=n.n.n" and
    /// "file=&lt;hex file name&gt;"; the file lies beside the record.
    /// </summary>
    public class NewVersionChecker
    {
        /// <summary>True with the newest version and outStr = the hex file's full address; false with outStr = what went wrong.</summary>
        public bool GetLatestVersionInfo(string product, out Version ver, out string outStr)
        {
            ver = null;
            string server = ConfigurationManager.AppSettings["UpdateServer"];
            if (string.IsNullOrEmpty(server))
            {
                outStr = "No update server is set (appSettings key UpdateServer).";
                return false;
            }

            try
            {
                Uri serverUri = new Uri(server);
                string record;
                using (WebClient client = new WebClient())
                {
                    record = client.DownloadString(new Uri(serverUri, product + ".txt"));
                }

                string file = null;
                foreach (string line in record.Split('\n'))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    if (pair.Length != 2) continue;
                    if (pair[0].Trim() == "version") ver = new Version(pair[1].Trim());
                    else if (pair[0].Trim() == "file") file = pair[1].Trim();
                }

                if (ver == null || string.IsNullOrEmpty(file))
                {
                    outStr = "The update server's record for " + product + " names no version or no file.";
                    return false;
                }

                outStr = new Uri(serverUri, file).ToString();
                return true;
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                ver = null;
                outStr = ex.Message;
                return false;
            }
        }
    }
}
