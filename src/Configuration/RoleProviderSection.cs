/*
 * Maps the roleProvider configuration section. defaultProvider names the entry of the providers
 * collection to use and defaults to an empty string, which RoleProviderHelper rejects. XmlNs lets
 * the section element carry an xmlns attribute.
 */
using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    public sealed class RoleProviderSection : ConfigurationSection
    {
        [ConfigurationProperty("defaultProvider", IsRequired = false,DefaultValue="")]
        public string DefaultProvider
        {
            get { return this["defaultProvider"] as string; }
            set { this["defaultProvider"] = value; }
        }
        [ConfigurationProperty("providers")]
        public RoleProviderSettingsCollection Providers
        {
            get { return this["providers"] as RoleProviderSettingsCollection; }
        }
        [ConfigurationProperty("xmlns")]
        public string XmlNs
        {
            get { return this["xmlns"] as string; }
            set { this["xmlns"] = value; }
        }
    }
}
