/*
 * Resolves the process-wide default RoleProvider from the roleProvider configuration section. It
 * caches both the chosen settings entry and the created instance in static fields.
 * GetDefaultRoleProvider calls GetRoleSettings, which calls GetRoleSection. Both caches are filled
 * with double-checked locking on one shared lock object, so after the first success neither
 * configuration reading nor reflection runs again. A failure leaves the caches empty, and the next
 * call tries again.
 */
using System;
using System.Configuration;
using System.Web.Security;
using System.Reflection;
using BelvaLix.Membership.Configuration;

namespace BelvaLix.Membership
{
    internal static class RoleProviderHelper
    {
        private static readonly object Locker = new object();
        private static RoleProvider _provider;
        private static RoleProviderSettings _defaultSettings;
        public static RoleProviderSettings GetRoleSettings()
        {
            // The unlocked check serves the common cached case. The second check inside the lock
            // stops two threads racing on first use from both doing the lookup.
            if (_defaultSettings == null)
            {
                lock (Locker)
                {
                    if (_defaultSettings == null)
                    {
                        RoleProviderSection section = GetRoleSection();
                        if (string.IsNullOrEmpty(section.DefaultProvider))
                        {
                            throw new Exception("未指定默认的供应程序");
                        }
                        _defaultSettings = section.Providers[section.DefaultProvider];
                        if (_defaultSettings == null)
                        {
                            throw new Exception(String.Format("未找到供应程序：{0}", section.DefaultProvider));
                        }
                    }
                }
            }
            return _defaultSettings;
        }
        public static RoleProvider GetDefaultRoleProvider()
        {
            if (_provider == null)
            {
                lock (Locker)
                {
                    if (_provider == null)
                    {
                        RoleProviderSettings settings = GetRoleSettings();
                        string providerTypeName = settings.Provider;
                        // The part before the last dot is taken as the assembly name, and the full
                        // string is the type name passed to CreateInstance. A name without a dot
                        // makes Substring throw.
                        string assemblyName = providerTypeName.Substring(0, providerTypeName.LastIndexOf('.'));
                        Assembly providerAssembly = Assembly.Load(assemblyName);
                        if (providerAssembly == null)
                        {
                            throw new Exception(string.Format("未能找到程序集：{0}", assemblyName));
                        }
                        object provider = providerAssembly.CreateInstance(providerTypeName);
                        // A null result from a type the assembly does not contain also lands in
                        // the else branch and throws.
                        if (provider is RoleProvider)
                        {
                            // Settings are attached before the instance is published, so callers
                            // never see a provider without its configuration.
                            ((RoleProvider)provider).Settings = settings;
                            _provider = provider as RoleProvider;
                            return _provider;
                        }
                        else
                        {
                            throw new Exception(String.Format("{0}不是Role的供应程序", providerTypeName));
                        }
                    }
                }
            }
            return _provider;
        }
        public static RoleProviderSection GetRoleSection()
        {
            // This is a direct cast, so a section of another type throws InvalidCastException
            // before the null check, which only catches an absent section.
            RoleProviderSection configSection = (RoleProviderSection)ConfigurationManager.GetSection("roleProvider");
            if (configSection == null)
            {
                throw new Exception("角色的节点配置不正确");
            }
            return configSection;
        }
    }
}
