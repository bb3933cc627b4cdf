using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// One privilege provider entry: its name, the provider's full type name and the virtual path
    /// of the privileges XML file.
    /// </summary>
    public sealed class PrivilegeProviderSettings : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return this["name"] as string; }
            set { this["name"] = value; }
        }
        [ConfigurationProperty("provider", IsRequired = true)]
        public string Provider
        {
            get { return this["provider"] as string; }
            set { this["provider"] = value; }
        }
        [ConfigurationProperty("configFile", IsRequired = true)]
        public string ConfigFile
        {
            get { return this["configFile"] as string; }
            set { this["configFile"] = value; }
        }
    }
}
