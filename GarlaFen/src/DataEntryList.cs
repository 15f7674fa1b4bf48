using System;
using System.Collections.Generic;

namespace GarlaFen
{
    /// <summary>
    /// One selectable list of data-entry values, identified by its Index.
    /// </summary>
    public class DataEntryList
    {
        public DataEntryList(int index, string name)
        {
            Index = index;
            Active = false;
            Name = name;
            // The default short name is the first three letters in upper case, or the whole name
            // when it is shorter.
            ShortName = name.Substring(0, Math.Min(3, name.Length)).ToUpper();
            DataEntries = new List<String>();
        }

        public DataEntryList(int index, string name, string short_name) : this(index, name)
        {
            ShortName = short_name;
        }

        public DataEntryList(int index, string name, string short_name, bool is_active) : this(index, name, short_name)
        {
            Active = is_active;
        }

        public int Index { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }
        public List<String> DataEntries { get; private set; }

        public bool Active { get; set; }
    }
}
