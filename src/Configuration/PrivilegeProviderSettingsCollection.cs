/*
 * Holds the configured privilege provider entries as a collection keyed by each entry's Name.
 * PrivilegeProviderHelper uses it to find the default provider by name. The integer indexer reads
 * or replaces an entry by position.
 */
using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    [ConfigurationCollection(typeof(PrivilegeProviderSettings))]
    public sealed class PrivilegeProviderSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() { return new PrivilegeProviderSettings(); }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PrivilegeProviderSettings)element).Name;
        }

        public PrivilegeProviderSettings this[int index]
        {
            get
            {
                return (PrivilegeProviderSettings)BaseGet(index);
            }
            // Removes any element at that position first and then inserts the new one there, so
            // replacing keeps the count unchanged.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Hides the inherited property-name indexer. Returns null when no entry has that Name.
        /// </summary>
        new public PrivilegeProviderSettings this[string key]
        {
            get
            {
                return (PrivilegeProviderSettings)BaseGet(key);
            }
        }
    }
}
