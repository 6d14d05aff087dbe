/*
 * Exposes application-scoped settings through one shared instance, created when the class is first
 * used.
 */
using System.Configuration;

namespace MELNORA.Properties
{
    /// <summary>
    /// The program's settings, changeable in its .exe.config under applicationSettings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application scope makes the value read-only at run time; the default applies when the
        /// config file gives none.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8000")]
        public string PurchaseMELNORAWebsite
        {
            get { return (string)this["PurchaseMELNORAWebsite"]; }
        }
    }
}
