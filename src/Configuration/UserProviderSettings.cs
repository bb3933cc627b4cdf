using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// One user provider entry: its name, the provider's full type name, the name of a
    /// connectionStrings entry and how passwords are stored.
    /// </summary>
    public sealed class UserProviderSettings : ConfigurationElement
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
        [ConfigurationProperty("passwordEncrypt", DefaultValue = PasswordEncrypt.MD5)]
        public PasswordEncrypt PasswordEncrypt
        {
            get { return (PasswordEncrypt)this["passwordEncrypt"]; }
            set { this["passwordEncrypt"] = value; }
        }
    }
}
