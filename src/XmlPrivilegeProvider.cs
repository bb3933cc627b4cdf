/*
 * Keeps privilege rules in an XML file: membership, then privileges, then one privilege element
 * per code attribute. Each privilege has users and roles children whose allow and deny attributes
 * hold comma-separated IDs with a trailing comma, such as "u1,u2,". Doc loads the document on
 * first use and keeps it in memory. The four list methods query it by XPath, and each add or
 * remove method edits it and at once writes the whole document back to the file. The path comes
 * from Settings.ConfigFile mapped through the current request, so Settings must be set and an
 * HttpContext must exist whenever the file is read or written.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

namespace BelvaLix.Membership
{
    public class XmlPrivilegeProvider : PrivilegeProvider
    {
        private const string ConfigPath = "/membership/privileges";
        private const string NodeName = "privilege";
        private const string Code = "code";
        private XmlDocument _Doc;
        private string ConfigFilePath
        {
            get
            {
                // MapPath turns ConfigFile, such as a ~/ path, into a physical path. With no
                // current request, HttpContext.Current is null and this throws.
                return System.Web.HttpContext.Current.Server.MapPath(this.Settings.ConfigFile);
            }
        }
        /// <summary>
        /// Loaded once per provider instance and cached. A file that is missing or cannot be parsed
        /// gives way to the document as loaded so far; missing root and privileges elements are
        /// created in memory so later lookups find their parent.
        /// </summary>
        private XmlDocument Doc
        {
            get
            {
                if (this._Doc == null)
                {
                    // _Doc is assigned before Load. An exception other than the two caught
                    // therefore still leaves it set, and later reads use the repaired document
                    // without loading the file again.
                    this._Doc = new XmlDocument();
                    // With no resolver, the loader fetches no external resources, such as DTDs
                    // named in the file.
                    this._Doc.XmlResolver = null;
                    try
                    {
                        this._Doc.Load(ConfigFilePath);
                    }
                    catch (System.IO.FileNotFoundException) { }
                    catch (XmlException) { }
                    finally
                    {
                        if (this._Doc.DocumentElement == null || this._Doc.DocumentElement.Name != "membership")
                        {
                            this._Doc.AppendChild(this._Doc.CreateElement("membership"));
                        }
                        if (XmlHelper.FindNode(this._Doc, ConfigPath) == null)
                        {
                            XmlNode privilegeNode = this._Doc.CreateElement("privileges");
                            this._Doc.DocumentElement.AppendChild(privilegeNode);
                        }
                    }
                }
                return this._Doc;
            }
        }
        private void SaveXmlDocument()
        {
            // Writes the whole in-memory document, including any elements Doc created, over the
            // file.
            this.Doc.Save(ConfigFilePath);
        }
        #region 实现抽象方法
        public override string[] AllowUsers(string privilegeCode)
        {
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/users[@allow]", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode userNode = XmlHelper.FindNode(this.Doc, xpath);
            // A null node yields an empty array, so callers can loop over the result without a
            // null check.
            if (userNode == null) { return new string[0]; }
            string values = XmlHelper.GetAttributeValue(userNode, "allow");
            char[] separator = new char[1] { ',' };
            // RemoveEmptyEntries drops the empty piece after the trailing comma and any doubled
            // commas, so "u1,,u2," gives u1 and u2.
            return values.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        public override string[] AllowRoles(string privilegeCode)
        {
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/roles[@allow]", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode rolesNode = XmlHelper.FindNode(this.Doc, xpath);
            if (rolesNode == null) { return new string[0]; }
            string values = XmlHelper.GetAttributeValue(rolesNode, "allow");
            char[] separator = new char[1] { ',' };
            return values.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Deny lists are read the same way as allow lists, from the deny attribute of a users or
        /// roles element that carries one.
        /// </summary>
        public override string[] DenyUsers(string privilegeCode)
        {
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/users[@deny]", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode userNode = XmlHelper.FindNode(this.Doc, xpath);
            if (userNode == null) { return new string[0]; }
            string values = XmlHelper.GetAttributeValue(userNode, "deny");
            char[] separator = new char[1] { ',' };
            return values.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        public override string[] DenyRoles(string privilegeCode)
        {
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/roles[@deny]", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode rolesNode = XmlHelper.FindNode(this.Doc, xpath);
            if (rolesNode == null) { return new string[0]; }
            string values = XmlHelper.GetAttributeValue(rolesNode, "deny");
            char[] separator = new char[1] { ',' };
            return values.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        public override void RemoveUserInPrivilege(string privilegeCode, string userID, bool isAllow)
        {
            string attr = isAllow ? "allow" : "deny";
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/users[@{4}]", ConfigPath, NodeName, Code, privilegeCode, attr);
            XmlNode target = XmlHelper.FindNode(this.Doc, xpath);
            // Nothing is changed or saved when the privilege, or a list element carrying this
            // attribute, is absent.
            if (target == null) { return; }
            string values = XmlHelper.GetAttributeValue(target, attr);
            List<string> ids = new List<string>(values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Every occurrence of the ID is removed. Example: "a,b,a," without a becomes "b,".
            ids.RemoveAll(id => id == userID);
            // The list is rebuilt in the trailing-comma form the add methods write. An emptied
            // list becomes "" but the attribute stays on the element.
            values = ids.Count == 0 ? "" : string.Join(",", ids) + ",";
            XmlHelper.SetAttributeValue(target, attr, values);
            // The file is saved even when the ID was not in the list.
            this.SaveXmlDocument();
        }

        public override void RemoveRoleInPrivelege(string privelegeCode, string roleID, bool isAllow)
        {
            string attr = isAllow ? "allow" : "deny";
            string xpath = String.Format("{0}/{1}[@{2}='{3}']/roles[@{4}]", ConfigPath, NodeName, Code, privelegeCode, attr);
            XmlNode target = XmlHelper.FindNode(this.Doc, xpath);
            if (target == null) { return; }
            string values = XmlHelper.GetAttributeValue(target, attr);
            List<string> ids = new List<string>(values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            ids.RemoveAll(id => id == roleID);
            values = ids.Count == 0 ? "" : string.Join(",", ids) + ",";
            XmlHelper.SetAttributeValue(target, attr, values);
            this.SaveXmlDocument();
        }

        public override void AddUserToPrivilege(string privilegeCode, string userID, bool isAllow)
        {
            string attr = isAllow ? "allow" : "deny";
            string xpath = String.Format("{0}/{1}[@{2}='{3}']", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode target = XmlHelper.FindNode(this.Doc, xpath);
            // A missing privilege element is created under privileges; it receives its code
            // attribute just below.
            if (target == null)
            {
                XmlNode parent = XmlHelper.FindNode(this.Doc, ConfigPath);
                if (parent == null) { return; }
                target = parent.OwnerDocument.CreateElement(XmlPrivilegeProvider.NodeName);
                parent.AppendChild(target);
            }
            XmlHelper.SetAttributeValue(target, Code, privilegeCode);
            // SelectSingleNode with a relative path takes the first users child, whatever
            // attributes it has.
            XmlNode users_node = target.SelectSingleNode("users");
            if (users_node == null)
            {
                users_node = target.OwnerDocument.CreateElement("users");
                target.AppendChild(users_node);
            }
            // The attribute is created empty when missing, so it exists before XmlHelper reads and
            // writes it.
            XmlAttribute att = users_node.Attributes[attr];
            if (att == null)
            {
                att = users_node.OwnerDocument.CreateAttribute(attr);
                users_node.Attributes.Append(att);
            }
            string values = XmlHelper.GetAttributeValue(users_node, attr);
            // An ID already present is taken out first, so each ID stands in the list once.
            values = ("," + values).Replace("," + userID + ",", ",").Substring(1);
            // The ID is appended with a trailing comma, so re-adding an existing ID moves it to
            // the end of the list.
            values = values + userID + ",";
            XmlHelper.SetAttributeValue(users_node, attr, values);

            this.SaveXmlDocument();
        }

        public override void AddRoleToPrivilege(string privilegeCode, string roleID, bool isAllow)
        {
            string attr = isAllow ? "allow" : "deny";
            string xpath = String.Format("{0}/{1}[@{2}='{3}']", ConfigPath, NodeName, Code, privilegeCode);
            XmlNode target = XmlHelper.FindNode(this.Doc, xpath);
            if (target == null)
            {
                XmlNode parent = XmlHelper.FindNode(this.Doc, ConfigPath);
                if (parent == null) { return; }
                target = parent.OwnerDocument.CreateElement(XmlPrivilegeProvider.NodeName);

                parent.AppendChild(target);
            }
            XmlHelper.SetAttributeValue(target, XmlPrivilegeProvider.Code, privilegeCode);
            XmlNode roles_node = target.SelectSingleNode("roles");
            if (roles_node == null)
            {
                roles_node = target.OwnerDocument.CreateElement("roles");
                target.AppendChild(roles_node);
            }
            XmlAttribute att = roles_node.Attributes[attr];
            if (att == null)
            {
                att = roles_node.OwnerDocument.CreateAttribute(attr);
                roles_node.Attributes.Append(att);
            }
            string values = XmlHelper.GetAttributeValue(roles_node, attr);
            // Example: adding a to "a,b," gives ",a,b,", then ",b," after Replace, "b," after
            // Substring, and "b,a," after the append. Adding c to "" gives "c,".
            values = ("," + values).Replace("," + roleID + ",", ",").Substring(1);
            values = values + roleID + ",";
            XmlHelper.SetAttributeValue(roles_node, attr, values);

            this.SaveXmlDocument();
        }

        public override string[] GetAllPrivileges()
        {
            List<string> list = new List<string>();
            XmlNode parent = XmlHelper.FindNode(this.Doc, ConfigPath);
            // Non-element children such as comments have null Attributes and are skipped.
            foreach (XmlNode node in parent)
            {
                // Any element child with a non-empty code attribute counts, whatever its element
                // name. Codes come back in document order, duplicates included.
                XmlAttribute att = node.Attributes == null ? null : node.Attributes[Code];
                if (att != null && att.Value != "")
                {
                    list.Add(att.Value);
                }
            }
            return list.ToArray();
        }
        #endregion
    }
}
