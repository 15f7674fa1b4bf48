/*
 * Builds one configuration variable from a tab-separated row of the reader's variable table,
 * copies an existing variable, and can copy one into a different group. The row constructor fills
 * every field, including the group taken from the location, and creates an option map only for
 * enumerated variables. AddOption fills that map as option rows arrive after their variable.
 */
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    //==================================================================================================
    public class DorlaviaConfigVariable : IConfigVariable
    //==================================================================================================
    {
        protected string _location;
        //------------------------------------------------------
        public string Location
        //------------------------------------------------------
        {
            get { return _location; }
        }

        //------------------------------------------------------
        public DorlaviaConfigVariable(string vtline)
        //------------------------------------------------------
        {
            // Columns are read by position as id, location, type, min, max, name, value. A row
            // with fewer than seven columns throws IndexOutOfRangeException, and a non-numeric id,
            // type, min or max throws FormatException.
            string[] values = vtline.Split('\t');
            _id = Int32.Parse(values[0]);
            _location = values[1];
            _group = values[1];
            // The group is the location cut before its second dot. "3.2.7" gives "3.2", while
            // "3.2", "3" and ".5.6" stay whole, because the first dot must come after position 0.
            int i = _group.IndexOf('.');
            if (i > 0)
            {
                int j = _group.IndexOf('.', i + 1);
                if (j > 0)
                    _group = _group.Remove(j);
            }
            _type = (ConfigVariableType)Int32.Parse(values[2]);
            _min = Int64.Parse(values[3]);
            _max = Int64.Parse(values[4]);
            _name = values[5];
            // The old value starts equal to the current value, so both hold the value read from
            // the table.
            _oldvalue = _value = values[6];
            // Only enumerated variables get an option map, so AddOption is the only code here that
            // relies on it.
            if (_type == ConfigVariableType.Enumerate)
                _options = new Dictionary<int, string>();
        }

        //------------------------------------------------------
        public DorlaviaConfigVariable(DorlaviaConfigVariable src)
        //------------------------------------------------------
        {
            _group = src._group;
            _id = src._id;
            _location = src._location;
            _max = src._max;
            _min = src._min;
            _name = src._name;
            _oldvalue = src._oldvalue;
            _options = src.Options;   // could be null. The constructor creates a new map if enumerated.
            _type = src._type;
            _value = src._value;
        }

        //--------------------------------------------------------------------------------------
        static public DorlaviaConfigVariable CopyToGroup(DorlaviaConfigVariable src, String group)
        //--------------------------------------------------------------------------------------
        {
            // The initializer runs after the copy constructor has copied src's group, so the copy
            // ends up with the group given here.
            return new DorlaviaConfigVariable(src) { _group = group };
        }

        //--------------------------------------------
        public void AddOption(int Index, string Option)
        //--------------------------------------------
        {
            // Options given to a non-enumerated variable are ignored. For a repeated index the
            // first option added is kept.
            if (_type == ConfigVariableType.Enumerate && !_options.ContainsKey(Index))
            {
                _options.Add(Index, Option);
            }
        }
    }
}
