/*
 * Reads the userProvider section the same way, by key through ConfigurationSection's indexer: a
 * default provider name and a collection of entries.
 */
using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// The "userProvider" section. defaultProvider names an entry under providers.
    /// </summary>
    public sealed class UserProviderSection : ConfigurationSection
    {
        /// <summary>
        /// Not required and empty by default, so a missing attribute gives an empty string, not
        /// null.
        /// </summary>
        [ConfigurationProperty("defaultProvider", IsRequired = false, DefaultValue = "")]
        public string DefaultProvider
        {
            get { return this["defaultProvider"] as string; }
            set { this["defaultProvider"] = value; }
        }
        [ConfigurationProperty("providers")]
        public UserProviderSettingsCollection Providers
        {
            get { return this["providers"] as UserProviderSettingsCollection; }
        }
    }
}
