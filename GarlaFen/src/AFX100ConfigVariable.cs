/*
 * Describes one AFX-100 reader setting as a configuration variable. A static table maps each
 * numeric variable id to a display name, a type, an allowed range and, for enumerated settings, an
 * option list. The main constructor looks the id up in that table and fills the instance from it.
 * For enumerated settings it builds an index-to-text option map and expands a bare index such as
 * "2" into "2 (Espanõl)". The copy constructor and CopyToGroup let callers clone a variable into a
 * named group without changing the original.
 */
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    public class AFX100ConfigVariable : IConfigVariable
    {
        /// <summary>
        /// One row of the id table. For enumerated rows the option entries run from min to max, so
        /// max is one less than the option count: Language has four names and max 3.
        /// </summary>
        protected struct VarInfo
        {
            public int varId;
            public string name;
            public ConfigVariableType type;
            public long min;
            public long max;
            public string[] options;
        }

        protected string _location;
        public string Location
        {
            get { return _location; }
        }

        protected static readonly string[] languages = new string[] { "English", "Français", "Espanõl", "Português" };
        protected static readonly string[] keypad = new string[] { "Right-handed", "Left-handed" };
        protected static readonly string[] temperature_unit = new string[] { "°F", "°C" };
        protected static readonly string[] id_code_format = new string[] { "ISO 24631-6 with timestamp", "ISO 24631-6 without timestamp", "15 Digits" };

        /// <summary>
        /// The constructor looks ids up here, so only ids listed in this table can be constructed.
        /// Boolean rows have no options and a range of 0 to 1.
        /// </summary>
        protected static readonly List<VarInfo> AFX100_VAR_LIST = new List<VarInfo>(new VarInfo[] {
            new VarInfo(){
                varId=4,
                name="Buzzer",
                type=ConfigVariableType.Boolean,
                min=0,
                max=1,
            },
            new VarInfo(){
                varId=200,
                name="Vibrator",
                type=ConfigVariableType.Boolean,
                min=0,
                max=1,
            },
            new VarInfo(){
                varId=201,
                name="Keypad",
                type=ConfigVariableType.Enumerate,
                min=0,
                max=1,
                options=keypad
            },
            new VarInfo(){
                varId=202,
                name="Language",
                type=ConfigVariableType.Enumerate,
                min=0,
                max=3,
                options=languages
            },
            new VarInfo(){
                varId=203,
                name="Wireless Sync",
                type=ConfigVariableType.Boolean,
                min=0,
                max=1,
            },
            new VarInfo(){
                varId=204,
                name="ID Code Format",
                type=ConfigVariableType.Enumerate,
                min=0,
                max=2,
                options=id_code_format
            },
            new VarInfo(){
                varId=205,
                name="Temperature Transmission",
                type=ConfigVariableType.Boolean,
                min=0,
                max=1,
            },
            new VarInfo(){
                varId=206,
                name="Temperature Unit",
                type=ConfigVariableType.Enumerate,
                min=0,
                max=1,
                options=temperature_unit
            }
        });

        public AFX100ConfigVariable(int var, string value)
        {
            // For an unknown id FindIndex returns -1, and the indexer on the next line then throws
            // ArgumentOutOfRangeException.
            int index = AFX100_VAR_LIST.FindIndex(n => n.varId == var);
            VarInfo info = AFX100_VAR_LIST[index];

            _id = var;
            _location = string.Empty;
            _group = string.Empty;
            _type = info.type;
            _min = info.min;
            _max = info.max;
            _name = info.name;
            _oldvalue = _value = value;
            if (_type == ConfigVariableType.Enumerate)
            {
                _options = new Dictionary<int, string>();
                // Options are added in table order, so each map key equals the option's position
                // in the table row.
                for (int i = 0; i < info.options.Length; i++)
                {
                    AddOption(i, info.options[i]);
                }

                // A value is treated as a bare index only when it lacks at least one of the two
                // parentheses. A value that already holds both, such as "1 (Left-handed)", is kept
                // as given.
                if (!(value.Contains("(")) || !(value.Contains(")")))
                {
                    // A non-numeric value makes int.Parse throw, and an index with no option
                    // throws KeyNotFoundException. Example: Keypad with "1" becomes "1
                    // (Left-handed)".
                    int index2 = int.Parse(value);
                    _oldvalue = _value = value + " (" + _options[index2] + ")";
                }
            }
        }

        public AFX100ConfigVariable(AFX100ConfigVariable src)
        {
            _group = src._group;
            _id = src._id;
            _location = src._location;
            _max = src._max;
            _min = src._min;
            _name = src._name;
            _oldvalue = src._oldvalue;
            _options = src.Options;
            _type = src._type;
            _value = src._value;
        }

        /// <summary>
        /// Returns a copy that differs from src only in its group; src keeps its own group.
        /// </summary>
        public static AFX100ConfigVariable CopyToGroup(AFX100ConfigVariable src, string group)
        {
            AFX100ConfigVariable dst = new AFX100ConfigVariable(src);
            dst._group = group;
            return dst;
        }

        public void AddOption(int Index, string Option)
        {
            // The type check means options are only ever added to enumerated variables, the only
            // kind whose map the table constructor creates. When an index is already present, its
            // first text is kept.
            if (_type == ConfigVariableType.Enumerate && !_options.ContainsKey(Index))
            {
                _options.Add(Index, Option);
            }
        }

    }
}
