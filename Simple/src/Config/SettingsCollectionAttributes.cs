/*
 * Gives string access to an XML element's attributes by local name. It copies them into a
 * dictionary at construction and writes each change through to the element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Simple.Config
{
    public class SettingsCollectionAttributes
    {
        Dictionary<string, string> _atts;
        XElement _xSet;


        internal SettingsCollectionAttributes(SettingsCollection parent)
        {
            _xSet = parent.XElement;
            var atts = _xSet.Attributes().ToArray();
            _atts = new Dictionary<string, string>(atts.Length);
            foreach (var att in atts)
                _atts.Add(att.Name.LocalName, att.Value);
        }

        /// <summary>
        /// Missing names read as null. The setter updates the cache and the element together; a
        /// null value removes the attribute from the element but leaves a null entry in the cache.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string val = null;
                _atts.TryGetValue(name, out val);
                return val;
            }
            set
            {
                if (_atts.ContainsKey(name))
                    _atts[name] = value;
                else
                    _atts.Add(name, value);
                _xSet.SetAttributeValue(name, value);
            }
        }
    }
}
