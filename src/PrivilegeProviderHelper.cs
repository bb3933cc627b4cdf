/*
 * Locates and creates the process-wide default PrivilegeProvider from the privilegeProvider
 * configuration section. GetSection reads the section, and DefaultSettings picks the entry named
 * by defaultProvider. GetDefaultProvider loads that entry's type, attaches the settings and caches
 * the instance. Both results live in static fields guarded by one lock.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Web;
using BelvaLix.Membership.Configuration;

namespace BelvaLix.Membership
{
    internal static class PrivilegeProviderHelper
    {
        private static readonly object Locker = new object();
        private static PrivilegeProviderSettings _Settings;
        private static PrivilegeProvider _provider;


        public static PrivilegeProviderSection GetSection()
        {
            // The as cast gives null both when the section is absent and when it is of another
            // type, and both cases throw.
            PrivilegeProviderSection configSection = ConfigurationManager.GetSection("privilegeProvider") as PrivilegeProviderSection;
            if (configSection == null)
            {
                throw new Exception("未能发现privilegeProviders配置节点");
            }
            return configSection;
        }
        public static PrivilegeProviderSettings DefaultSettings()
        {
            // A cached entry is returned without locking; on a miss the lookup runs under the
            // lock.
            if (_Settings != null) { return _Settings; }
            lock (Locker)
            {
                PrivilegeProviderSection configSection = GetSection();
                if (string.IsNullOrEmpty(configSection.DefaultProvider))
                {
                    throw new Exception("未指定默认供应程序");
                }
                // The string indexer returns null when no entry carries that name, which the next
                // check turns into an exception.
                _Settings = configSection.Providers[configSection.DefaultProvider];
                if (_Settings == null)
                {
                    throw new Exception(String.Format("未找到供应程序：{0}", configSection.DefaultProvider));
                }
                return _Settings;
            }
        }
        public static PrivilegeProvider GetDefaultProvider()
        {
            if (_provider == null)
            {
                lock (Locker)
                {
                    if (_provider == null)
                    {
                        // DefaultSettings takes the same lock again; C# locks are re-entrant for
                        // the thread that holds them, so this call does not block.
                        PrivilegeProviderSettings settings = DefaultSettings();
                        string providerTypeName = settings.Provider;
                        // The assembly name is the type name up to its last dot. For example,
                        // BelvaLix.Membership.XmlPrivilegeProvider loads assembly
                        // BelvaLix.Membership. A name without a dot makes Substring throw.
                        string assemblyName = providerTypeName.Substring(0, providerTypeName.LastIndexOf('.'));
                        Assembly providerAssembly = Assembly.Load(assemblyName);
                        if (providerAssembly == null)
                        {
                            throw new Exception(String.Format("未能找到程序集：{0}", assemblyName));
                        }
                        object provider = providerAssembly.CreateInstance(providerTypeName);
                        // CreateInstance returns null for a type it cannot find; null fails this
                        // test and ends in the exception below.
                        if (provider is PrivilegeProvider)
                        {
                            // Settings are attached before the instance is published.
                            ((PrivilegeProvider)provider).Settings = settings;
                            _provider = provider as PrivilegeProvider;
                            return _provider;
                        }
                        else
                        {
                            throw new Exception(String.Format("{0}不是Privilege的供应程序", providerTypeName));
                        }

                    }
                }
            }
            return _provider;
        }
    }
}
