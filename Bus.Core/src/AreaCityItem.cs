/*
 * Builds a shared area hierarchy from the flat code-to-item dictionary returned by
 * AreaLoader.GetAreaItems, linking each item into the Citys list of the item whose code matches
 * its ParentCode and keeping two-character codes as top-level areas. Load and Unload are reference
 * counted under one lock: the first Load builds the links, and the Unload that drops the count
 * below one tears them down. The singleton indexer and enumeration read the static collections and
 * need a prior Load.
 */
using System;
using System.Collections.Generic;

namespace Bus.Core
{
    public class AreaCitys : System.Collections.Generic.IEnumerable<AreaItem>
    {
        private static object s_locker = new object();

        private static System.Collections.Generic.Dictionary<string, AreaItem> s_areas = null;

        private static System.Collections.Generic.List<AreaItem> s_tops = null;

        public static AreaCitys Areas
        {
            get { return s_inst; }
        }

        public static bool IsLoaded
        {
            get
            {
                lock (s_locker)
                {
                    return s_loadCount > 0;
                }
            }
        }

        public static System.Collections.Generic.List<AreaItem> TopAreas
        {
            get
            {
                if (s_tops == null) { throw new Exception("null initialize."); }
                return s_tops;
            }
        }

        public static void Load()
        {
            AreaItem areaItem;
            // Later Load calls reuse the existing tree and only raise the count, so each Load
            // needs a matching Unload.
            lock (s_locker)
            {
                if (s_areas == null)
                {
                    s_areas = AreaLoader.GetAreaItems();
                    s_tops = new List<AreaItem>(34);
                    foreach (var kvp in s_areas)
                    {
                        // Two-character codes are roots; a code such as "1101" is added to the
                        // Citys of "11", and an item whose parent code is not in the dictionary is
                        // left unlinked.
                        if (kvp.Key.Length.Equals(2)) { s_tops.Add(kvp.Value); continue; }
                        areaItem = null;
                        if (s_areas.TryGetValue(kvp.Value.ParentCode, out areaItem))
                        {
                            if (areaItem.Citys == null) { areaItem.Citys = new List<AreaItem>(8); }
                            areaItem.Citys.Add(kvp.Value);
                        }
                    }
                }
                s_loadCount++;
            }
        }

        public static void Unload()
        {
            lock (s_locker)
            {
                // The count is decremented only while data exists, so an extra Unload leaves it
                // unchanged; the next Load after teardown rebuilds everything.
                if (s_areas != null && (--s_loadCount) < 1)
                {
                    foreach (var kvp in s_areas)
                    {
                        if (kvp.Value.Citys != null)
                        {
                            kvp.Value.Citys.Clear();
                            kvp.Value.Citys = null;
                        }
                    }
                    s_areas.Clear(); s_areas = null;
                    s_tops.Clear(); s_tops = null;
                }
            }
            GC.Collect();
        }

        private AreaCitys() { }

        public AreaItem this[string areaCode]
        {
            get
            {
                if (s_areas == null) { throw new Exception("null initialize."); }

                AreaItem item = null;
                // Null, empty and unknown codes all yield null instead of throwing.
                if (!Simple.Expansion.IsNullOrEmpty(areaCode))
                {
                    s_areas.TryGetValue(areaCode, out item);
                }
                return item;
            }
        }

        public System.Collections.Generic.IEnumerator<AreaItem> GetEnumerator()
        {
            // Only top-level areas are enumerated; before Load s_tops is null and this call
            // throws.
            return s_tops.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return s_tops.GetEnumerator();
        }

        private static int s_loadCount = 0;

        private static AreaCitys s_inst = new AreaCitys();
    }

    public class AreaItem
    {
        public string AreaCode { get; private set; }
        public string AreaName { get; private set; }
        public int Sort { get; private set; }

        public string ParentCode { get; private set; }

        public System.Collections.Generic.List<AreaItem> Citys { get; internal set; }

        /// <summary>
        /// ParentCode drops the last two characters, so a code shorter than two characters makes
        /// Substring throw.
        /// </summary>
        internal AreaItem(string acode, string aname, int sort) { AreaCode = acode; AreaName = aname; Sort = sort; ParentCode = acode.Substring(0, acode.Length - 2); }

        internal AreaItem() { }

        public override string ToString()
        {
            return AreaName;
        }
    }


}
