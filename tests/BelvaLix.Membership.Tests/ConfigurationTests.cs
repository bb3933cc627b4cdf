/*
 * Builds a site whose config drops the privilegeProvider section, points userProvider's default at
 * a provider named Nobody and empties roleProvider's default, then expects Privilege, User and
 * Role each to throw a plain Exception with its own message.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void MissingSectionEmptyOrUnknownDefaultGiveTheHelpersMessages()
        {
            SiteHost host = SiteHost.Create(config =>
            {
                // Removing the declaration as well as the element leaves no privilegeProvider
                // section at all.
                config = Regex.Replace(config, "<section name=\"privilegeProvider\"[^>]*>", "");
                config = Regex.Replace(config, "<privilegeProvider .*</privilegeProvider>", "", RegexOptions.Singleline);
                config = config.Replace("<userProvider defaultProvider=\"SqlUserProvider\">", "<userProvider defaultProvider=\"Nobody\">");
                return config.Replace("<roleProvider defaultProvider=\"SqlXmlRoleProvider\">", "<roleProvider defaultProvider=\"\">");
            });
            Assert.Equal("未能发现privilegeProviders配置节点", Assert.Throws<Exception>(() => host.Run(() => Privilege.GetAllPrivileges())).Message);
            Assert.Equal("未找到供应程序：Nobody", Assert.Throws<Exception>(() => host.Run(() => User.GetUsers())).Message);
            Assert.Equal("未指定默认的供应程序", Assert.Throws<Exception>(() => host.Run(() => Role.GetRoles())).Message);
        }
    }
}
