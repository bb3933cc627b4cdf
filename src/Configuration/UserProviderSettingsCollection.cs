/*
 * Holds the provider entries of a configuration section, keyed by each entry's Name. The string
 * indexer finds an entry by that name and returns null when none matches. The integer indexer
 * reads by position, and its setter removes any entry at that index before adding the new one
 * there.
 */
using System.Configuration;
namespace BelvaLix.Membership.Configuration
{
    [ConfigurationCollection(typeof(UserProviderSettings))]
    public sealed class UserProviderSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new UserProviderSettings();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((UserProviderSettings)element).Name;
        }

        public UserProviderSettings this[int index]
        {
            get
            {
                return (UserProviderSettings)BaseGet(index);
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        new public UserProviderSettings this[string key]
        {
            get
            {
                return (UserProviderSettings)BaseGet(key);
            }
        }
    }
}
