using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// One role provider entry: its name, the provider's full type name, the name of a
    /// connectionStrings entry and the virtual path of the roles XML file.
    /// </summary>
    public sealed class RoleProviderSettings : ConfigurationElement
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
        [ConfigurationProperty("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get { return this["connectionString"] as string; }
            set { this["connectionString"] = value; }
        }
        [ConfigurationProperty("configFile", IsRequired = true)]
        public string ConfigFile
        {
            get { return this["configFile"] as string; }
            set { this["configFile"] = value; }
        }
    }
}
