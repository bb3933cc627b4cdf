/*
 * Reads the privilegeProvider section through ConfigurationSection's indexer, giving the default
 * provider's name and the collection of provider entries.
 */
using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// The "privilegeProvider" section. defaultProvider names an entry under providers.
    /// </summary>
    public sealed class PrivilegeProviderSection : ConfigurationSection
    {
        /// <summary>
        /// Optional with an empty default, so leaving the attribute out reads the same as
        /// defaultProvider="".
        /// </summary>
        [ConfigurationProperty("defaultProvider", IsRequired = false, DefaultValue = "")]
        public string DefaultProvider
        {
            get { return this["defaultProvider"] as string; }
            set { this["defaultProvider"] = value; }
        }
        [ConfigurationProperty("providers")]
        public PrivilegeProviderSettingsCollection Providers
        {
            get { return this["providers"] as PrivilegeProviderSettingsCollection; }
        }
    }
}
