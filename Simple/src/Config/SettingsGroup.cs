/*
 * Maps group names to settings collections, keyed by the local name of each collection's XML
 * element and tied to a root element. Adding a collection whose element has no parent attaches
 * that element under the root. The indexer returns null for unknown names instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Simple.Config
{
    /// <summary>
    /// 配置集合分组。
    /// </summary>
    public class SettingsGroup : Dictionary<string, SettingsCollection>
    {
        /// <summary>
        /// The constructor does not check for null; Add attaches detached collection elements under
        /// it.
        /// </summary>
        private XElement _root;

        /// <summary>
        /// 获取与指定群组名称关联的配置集合。
        /// </summary>
        /// <param name="groupName">要操作的配置集合的分组名称。</param>
        /// <returns>字典中与指定键相关联的值；如果未找到该键，则返回null。</returns>
        public new SettingsCollection this[string groupName]
        {
            get
            {
                // This indexer hides the base one, so only a SettingsGroup-typed reference gets
                // null for a missing name; through a Dictionary reference, KeyNotFoundException is
                // thrown.
                if (ContainsKey(groupName))
                {
                    return base[groupName];
                }

                return null;
            }
        }

        /// <summary>
        /// 以指定的XML分组元素初始化集合类。
        /// </summary>
        /// <param name="root"></param>
        public SettingsGroup(XElement root)
        {
            _root = root;
        }

        #region 添加配置集合

        

        /// <summary>
        /// 在此集合中添加指定的配置集合。
        /// </summary>
        /// <param name="settings"></param>
        public void Add(SettingsCollection settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (settings.XElement == null)
            {
                throw new Exception("指定要添加到分组中的配置集合的“SettingsElement”属性为空。");
            }

            // A duplicate local name throws ArgumentException before the element is attached,
            // leaving the XML unchanged. Namespaces are ignored, so names differing only by
            // namespace collide.
            Add(settings.XElement.Name.LocalName, settings);
            // An element that already has a parent stays where it is, even under another parent,
            // and the root is never added to itself.
            if (settings.XElement.Parent == null && settings.XElement != _root)
            {
                _root.Add(settings.XElement);
            }
        }

        #endregion
    }
}
