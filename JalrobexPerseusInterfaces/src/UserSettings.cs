using System.Configuration;

namespace Jalrobex
{
    /// <summary>
    /// Base of the programs' user settings. Mono's settings store writes a value still at its
    /// default as an empty one: each value is set to itself first, so that it is written as it reads.
    /// </summary>
    public abstract class UserSettings : ApplicationSettingsBase
    {
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
