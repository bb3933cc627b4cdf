/*
 * Holds the configured role provider entries, created as RoleProviderSettings and keyed by each
 * entry's Name. RoleProviderHelper reads the default entry through the string indexer. The integer
 * indexer reads by position, or replaces by removing and reinserting at the same index.
 */
using System.Configuration;

namespace BelvaLix.Membership.Configuration
{
    [ConfigurationCollection(typeof(RoleProviderSettings))]
    public sealed class RoleProviderSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() { return new RoleProviderSettings(); }
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RoleProviderSettings)element).Name;
        }
        public RoleProviderSettings this[int index]
        {
            get
            {
                return (RoleProviderSettings)BaseGet(index);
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
        /// <summary>
        /// Hides the inherited property-name indexer. An unknown name gives null, which
        /// RoleProviderHelper turns into an exception.
        /// </summary>
        new public RoleProviderSettings this[string key]
        {
            get
            {
                return (RoleProviderSettings)BaseGet(key);
            }
        }
    }
}
