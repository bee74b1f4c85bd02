/*
 * Converts settings objects to and from text by reflection over their public properties. Serialize
 * works for any T. Deserialize fills a new T line by line: it parses IPAddress values itself and
 * converts the rest with Convert.ChangeType. It throws FormatException for a line without '=' or
 * one that names no property.
 */
using System;
using System.Net;
using System.Text;

namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// The hub's network settings. Serialize writes one "Name=value" line per property, the text
    /// that Deserialize reads back.
    /// </summary>
    public class IPSettings
    {
        public bool Config { get; set; }
        public bool DHCP { get; set; }
        public IPAddress DNS1 { get; set; }
        public IPAddress DNS2 { get; set; }
        public IPAddress Gateway { get; set; }
        public IPAddress IP { get; set; }
        public string MAC { get; set; }
        public IPAddress Mask { get; set; }
        public IPAddress StaticIP { get; set; }
        public IPAddress StaticMask { get; set; }
        public string NetBIOS { get; set; }

        public static string Serialize<T>(T settings)
        {
            var text = new StringBuilder();
            foreach (var property in typeof(T).GetProperties())
            {
                // A null value appends nothing, so it gives, for example, "DNS2=". Deserialize
                // reads that empty address back as null.
                text.Append(property.Name).Append('=').Append(property.GetValue(settings, null)).Append('\n');
            }
            return text.ToString();
        }

        public static T Deserialize<T>(string text) where T : new()
        {
            var settings = new T();
            // Splitting on both \r and \n accepts CRLF text, and RemoveEmptyEntries skips blank
            // lines.
            foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first '=' divides a line, so a value may itself contain '='. A property
                // that no line names keeps its default, and when a key is repeated the last value
                // wins.
                int equals = line.IndexOf('=');
                var property = equals < 0 ? null : typeof(T).GetProperty(line.Substring(0, equals).Trim());
                if (property == null)
                {
                    throw new FormatException("Not a setting: " + line);
                }
                var value = line.Substring(equals + 1).Trim();
                if (property.PropertyType == typeof(IPAddress))
                {
                    property.SetValue(settings, value.Length == 0 ? null : IPAddress.Parse(value), null);
                }
                else
                {
                    // For a bool, the text "True" or "false" is parsed without regard to case;
                    // text that cannot be converted throws FormatException.
                    property.SetValue(settings, Convert.ChangeType(value, property.PropertyType), null);
                }
            }
            return settings;
        }
    }
}
