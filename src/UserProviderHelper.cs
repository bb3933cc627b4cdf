/*
 * Reads the userProvider configuration section, takes the entry named by its default provider and
 * instantiates the type named in that entry. Settings and provider are cached in static fields, so
 * the work happens once per application domain. Both getters use double-checked locking on the
 * same Locker. GetDefaultProvider calls GetDefaultSettings while holding that lock, which works
 * because a Monitor lock can be re-entered by the same thread.
 */
using System;
using System.Reflection;
using BelvaLix.Membership.Configuration;
namespace BelvaLix.Membership
{
    internal static class UserProviderHelper
    {
        private static UserProviderSettings _settings;
        private static UserProvider _provider;
        private static readonly object Locker = new object();
        public static UserProvider GetDefaultProvider()
        {
            if (_provider == null)
            {
                lock (Locker)
                {
                    if (_provider == null)
                    {
                        UserProviderSettings settings = GetDefaultSettings();
                        string providerTypeName = settings.Provider;
                        //去除最后一个句点后的部分后形成程序集名称
                        //这里是个约定
                        string assemblyName = providerTypeName.Substring(0, providerTypeName.LastIndexOf('.'));
                        //加载此程序集
                        Assembly providerAssembly = Assembly.Load(assemblyName);
                        if (providerAssembly == null)
                        {
                            throw new Exception(string.Format("未能找到程序集：{0}", settings.Provider));
                        }
                        // CreateInstance returns null when the type is not in that assembly, and
                        // null fails the is test, so that case ends in the exception below.
                        object provider = providerAssembly.CreateInstance(providerTypeName);
                        if (provider is UserProvider)
                        {
                            UserProvider userProvider = provider as UserProvider;
                            // Settings are attached before the instance is cached, so callers
                            // never get an unconfigured provider from here.
                            userProvider.Settings = settings;
                            _provider = userProvider;
                        }
                        else
                        {
                            throw new Exception(string.Format("{0}不是User的供应程序", providerTypeName));
                        }
                    }
                }
            }
            return _provider;
        }
        /// <summary>
        /// 获得默认设置
        /// </summary>
        /// <returns>UserProviderSettings类型,config中默认节点的设置信息</returns>
        public static UserProviderSettings GetDefaultSettings()
        {
            if (_settings == null)
            {
                lock (Locker)
                {
                    if (_settings == null)
                    {
                        UserProviderSection section = GetSection();
                        // The string indexer returns null for an unknown name, which leads to the
                        // exception below.
                        _settings = section.Providers[section.DefaultProvider];
                        if (_settings == null)
                        {
                            throw new Exception(string.Format("未找到供应程序：{0}", section.DefaultProvider));
                        }
                    }
                }
            }
            return _settings;
        }
        /// <summary>
        /// 获得Config文件中配置节点信息
        /// </summary>
        /// <returns>UserProviderSection类型,config中userProvider节点的设置信息</returns>
        public static UserProviderSection GetSection()
        {
            // The as cast yields null both when the section is absent and when it is of another
            // type.
            UserProviderSection section = System.Configuration.ConfigurationManager.GetSection("userProvider") as UserProviderSection;

            if (section == null)
            {
                throw new Exception("未能发现userProvider配置节点");
            }
            return section;
        }
    }
}
