/*
 * Drives a tag reader over a text command protocol. Each request is a carriage-return-terminated
 * string sent through _connection.Command, and success is judged by an "OK" marker in the reply.
 * ValbelioRS420 covers device detection, session files, clock, language, profiles, configuration
 * variables, predefined output formats, data entry lists and session names. It shares the base
 * class's vars list, filling it on demand before looking up variables. ValbelioRS420SWUpdate is
 * offered only over a ValbelioRS420USB connection; it puts the reader into its bootloader, waits,
 * disconnects, then runs a HID bootloader dialog. ValbelioConfigVariable re-types a copied
 * variable so GetVariables can present variable 309 as a MAC address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace GarlaFen
{
    /// <summary>
    /// Implements the DORLAVIA protocol for an RS420 or EID8500 reader.
    /// </summary>
    /*
     * "Valbelio RS420 Reader Specification
     * Document no. DPST0071A"
     * 
     * RS420 User's Guide in Document no. DPST0069A
    */
    public class ValbelioRS420 : DorlaviaProtocol,
        IReaderClock, IReaderProfiles, IReaderDeleteFile, IDataEntryList, ISessionNames, IReaderLocalizable
    {
        /// <summary>
        /// test_connection compares the trimmed "id" reply against these strings with an exact,
        /// case-sensitive match, so any extra text or a different letter case fails detection.
        /// </summary>
        readonly string[] unit_ids = new string[]
            { "UNITID(EID8500)", "UNITID(RS420)", "UNITID(DTR5)" }; // unit_ids in versions of up to 1.46, identify this type of reader directly

        public override string ProtocolName
        {
            get
            {
                return "Valbelio RS420";
            }
        }

        /// <summary>
        /// DeviceID, DeviceName, SoftwareVersion and MemoryLevel each pass a reader-information
        /// label to cached_ri_value and return what it gives back, so these label strings must
        /// match the labels that method looks up.
        /// </summary>
        public override string DeviceID
        {
            get
            {
                return cached_ri_value( "Serial");
            }
        }
        public override string DeviceName
        {
            get
            {
                return cached_ri_value( "Model");
            }
        }

        public override string SoftwareVersion
        {
            get
            {
                return cached_ri_value( "FW version" );
            }
        }
        public override string MemoryLevel
        {
            get
            {
                return cached_ri_value( "Used memory");
            }
        }

        /// <summary>
        /// Detection probe. A failed send means the reader is not this type. Otherwise the reply is
        /// trimmed of surrounding whitespace and line endings and must equal one of unit_ids
        /// exactly; for example "UNITID(RS420)\r\n" matches, while "unitid(rs420)" does not.
        /// </summary>
        protected override bool test_connection(IReaderConnection connection)
        {
            string value;
            //0x55 - id (Return reader's identification string)
            if (!connection.Command("id\r", 500, out value, 50))
                return false;

            //Originally, only the RS420 and EID8500 would reply to this command, which is good
            //detection method for how the RS420 works; however, the new DTR5 has to be the same
            //here... but just in case, the new firmwares for the RS420 should also reply
            return (new List<String>(unit_ids)).Contains(value.Trim());
        }

        /// <summary>
        /// Sends nothing and always reports success, so callers never get an authentication step
        /// for this reader.
        /// </summary>
        public override bool GetAuth() // no password for newer dorlavia units
        {
            return true;
        }

        /// <summary>
        /// Asks for the current session and unwraps a reply of the form OK(x): Substring(3, Length
        /// - 4) drops the three leading characters and the closing parenthesis, so "OK(12)" gives
        /// "12". A failed send or any other reply shape returns null, and connection_error is not
        /// called on this path.
        /// </summary>
        public override object CurrentFileID()
        {
            string result;
            if (!_connection.Command("get_current\r", 500, out result, 250))
                return null;
            result = result.Trim();
            if (result.StartsWith("OK(") &&
                result.EndsWith(")"))
            {
                return result.Substring(3, result.Length - 4);
            }

            return null;
        }

        /// <summary>
        /// Reads every session header in one reply. Each CR-separated line that splits into six or
        /// more comma fields becomes a ReaderFile: field 0 is the ID, field 2 the code count, field
        /// 3 the quoted name, field 5 a YYMMDDHHmm stamp, and fields from 6 on are user fields. A
        /// failed send or a reply not ending in OK calls connection_error and then throws, so
        /// callers must catch.
        /// </summary>
        public override ReaderFile[] GetFileList()
        {
            string val;
            if (!_connection.Command("read_headers_date\r", 2000, out val, 250))
            {
                connection_error();
                throw new Exception("Sending command failed");
            }

            val = val.Trim();
            if (!val.EndsWith("OK"))
            {
                connection_error();
                throw new Exception("Command response was incomplete");
            }

            // Removes the trailing two-character OK, and the Trim then drops the line break that
            // preceded it, so no empty or OK line reaches the split.
            val = val.Remove(val.Length - 2).Trim();

            List<ReaderFile> out_list = new List<ReaderFile>();
            foreach (string line in val.Split('\r'))
            {
                string[] fields = line.Trim().Split(new char[] { ',' });
                if (fields.Length >= 6)
                {
                    DateTime create_date;
                    try
                    {
                        // The two-digit year is prefixed with "20", and seconds are fixed at zero.
                        // A stamp that is too short, non-numeric or out of range throws inside the
                        // try, so the catch substitutes the current local time rather than
                        // skipping the file.
                        create_date = new DateTime(
                            Int32.Parse("20" + fields[5].Substring(0, 2)), // YYMMDDHHmm
                            Int32.Parse(fields[5].Substring(2, 2)),
                            Int32.Parse(fields[5].Substring(4, 2)),
                            Int32.Parse(fields[5].Substring(6, 2)),
                            Int32.Parse(fields[5].Substring(8, 2)),
                            0
                        );
                    }
                    catch
                    {
                        create_date = System.DateTime.Now; // fallback
                    }

                    // Drops the first and last characters of field 3, which strips the surrounding
                    // quotes, so "\"FARM1\"" becomes FARM1.
                    string file_name = fields[3].Substring(1, fields[3].Length - 2);
                    int num_codes = int.Parse(fields[2]);
                    // Four user-field slots start as empty strings. Only fields after index 5 fill
                    // them, in order; for an eight-field line si is 2, so slots 0 and 1 receive
                    // fields 6 and 7, and slots 2 and 3 stay empty.
                    string[] strs = new string[] { "", "", "", "" };
                    for (int si = fields.Length - 6, j = 0; j < si; j++)
                    {
                        strs[j] = fields[6 + j];
                        strs[j] = strs[j].Trim(new char[] { '"' });
                        // Each user field is unquoted and then cut to three characters, so
                        // "\"WEIGHT\"" ends up as WEI, matching the three-character width
                        // write_session_header sends.
                        if (strs[j].Length > 3) // trunc to 3 char
                            strs[j] = strs[j].Remove(3);
                    }

                    out_list.Add(new ReaderFile(file_name, fields[0].Trim(), create_date, num_codes, strs));
                }
            }

            // file_cache is emptied only after a listing has been fully parsed; the throws above
            // leave it untouched.
            file_cache.Clear();
            return out_list.ToArray();
        }

        /// <summary>
        /// Deletes one session by its ID. The ID is sent unquoted. A failed send calls
        /// connection_error, while a reply that does not start with OK just returns false.
        /// </summary>
        public bool DeleteFile(ReaderFile file)
        {
            String val;
            string cmd = "clear_session " + file.ID.ToString() + "\r";
            if (!_connection.Command(cmd, 500, out val, 250))
            {
                connection_error();
                return false;
            }
            val = val.Trim();
            if (!val.StartsWith("OK"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes every session with the "all" form of the same command. It is sent with 120000 as
        /// its first numeric argument, far above the 500 used by the single-session delete.
        /// </summary>
        public override bool ClearMemory()
        {
            string val;
            if (!_connection.Command("clear_session all\r", 120000, out val, 250))
            {
                connection_error();
                return false;
            }
            val = val.Trim();
            if (!val.StartsWith("OK"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Upload limits reported to callers: at most three user fields, and file names of up to
        /// twelve characters.
        /// </summary>
        public override int UploadUserfieldsMax
        {
            get
            {
                return 3;
            }
        }

        public override int UploadFilenameMaxLength
        {
            get
            {
                return 12;
            }
        }

        public override bool CanCompareSessions
        {
            get
            {
                return true;
            }
        }

        #region xCreateHeader
        /// <summary>
        /// Builds write_header 0,"name" followed by one quoted field per entry, each forced to
        /// exactly three characters. For example, Fields {"WEIGHT","ID"} with name Pens gives
        /// write_header 0,"Pens","WEI","ID ". A null Fields sends the name alone. An OK(x) reply
        /// yields x, as in CurrentFileID; anything else throws, and connection_error is not called.
        /// </summary>
        protected override string write_session_header(string SessionName, string[] Fields)
        {
            string cmd = "write_header 0,\"" + SessionName + "\"";
            for (int i = 0; Fields != null && i < Fields.Length; ++i)
            {
                string trimmed = Fields[i];
                if (trimmed.Length > 3)
                    trimmed = trimmed.Substring(0, 3);
                else if (trimmed.Length < 3)
                    trimmed = trimmed.PadRight(3, ' ');

                cmd += ",";
                cmd += "\"" + trimmed + "\"";
            }

            string resp;
            if(!_connection.Command(cmd + "\r", 1000, out resp, 100))
            {
                throw new Exception("write_header command failed");
            }
            
            resp = resp.Trim();
            Console.WriteLine("xCreateHeader result is " + resp);

            if (resp.StartsWith("OK(") && resp.EndsWith(")"))
            {
                return resp.Substring(3, resp.Length - 4);
            }

            throw new Exception("write_header response error");
        }
        #endregion

        #region xOpenCompare
        /// <summary>
        /// Two commands must both answer OK. The first opens the session for comparison, and
        /// file_id must be a string because of the cast. The second writes variable 312 with the
        /// CompareAction value plus one, so an enum value of 0 is sent as 1. A failure at either
        /// step returns false, and nothing sent earlier is reverted.
        /// </summary>
        public override bool CompareSession(object file_id, CompareAction alert)
        {
            string resp;
            //This opens the selected session for comparison
            if (!_connection.Command("open_compare " + (string)file_id + "\r", 500, out resp, 250))
            {
                return false;
            }

            if (!resp.Trim().StartsWith("OK"))
            {
                return false;
            }
            
            //This will set the output for compare mode
            if (!_connection.Command("vw 312 " + (int)(alert + 1) + "\r", 500, out resp, 250))
            {
                return false;
            }

            if (!resp.Trim().StartsWith("OK"))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region IReaderClock Members

        /// <summary>
        /// Reads the date and the time with two separate commands, either of which calls
        /// connection_error if the send fails. dt is assigned only when both replies, after
        /// trimming, are at least six characters. The date is parsed as YYMMDD with "20" prefixed
        /// to the year, and the time as HHmmss. Non-digit text or an impossible value throws from
        /// Int32.Parse or the DateTime constructor instead of returning false.
        /// </summary>
        public bool GetClock(ref DateTime dt)
        {
            string date;

            if (!_connection.Command("get_date\r", 500, out date, 250))
            {
                connection_error();
                return false;
            }

            string time;
            if (!_connection.Command("get_time\r", 500, out time, 250))
            {
                connection_error();
                return false;
            }

            date = date.Trim();
            // The date reply must hold at least the six characters of YYMMDD; longer replies are
            // accepted and only their first six characters are read.
            if (date.Length < 6)
            {
                return false;
            }

            time = time.Trim();
            // The time reply must hold at least HHmmss, six characters.
            if (time.Length < 6)
            {
                return false;
            }

            dt = new DateTime(
                Int32.Parse("20" + date.Substring(0, 2)), // YYMMDD
                Int32.Parse(date.Substring(2, 2)),
                Int32.Parse(date.Substring(4, 2)),
                Int32.Parse(time.Substring(0, 2)), // HHmmss
                Int32.Parse(time.Substring(2, 2)),
                Int32.Parse(time.Substring(4, 2))
            );
            return true;
        }

        /// <summary>
        /// Writes the date before the time, in the same six-digit forms that GetClock reads. A
        /// reply lacking OK anywhere is treated like a failed send and also calls connection_error.
        /// If the time write fails, the date has already been changed on the reader.
        /// </summary>
        public bool SetClock(DateTime dt)
        {
            string ret;

            string date = dt.ToString("yyMMdd");
            string time = dt.ToString("HHmmss");

            if (!_connection.Command("set_date " + date + "\r", 500, out ret, 250) || !ret.Contains("OK"))
            {
                connection_error();
                return false;
            }

            if (!_connection.Command("set_time " + time + "\r", 500, out ret, 250) || !ret.Contains("OK"))
            {
                connection_error();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads variable 300 and maps its lowercased text to a language code. The "(en", "(fr" and
        /// "(es" tests look for a name that follows an opening parenthesis, while Portuguese is
        /// matched on "por" anywhere in the text. Unrecognised text falls back to "en". A failed
        /// read returns an empty string, so callers can tell a failure apart from the fallback.
        /// </summary>
        public string GetLanguage()
        {
            string language;
            string value;
            if (!GetVariable(300, out value)) { return String.Empty; }
            value = value.ToLower();
            //Var 300
            /* Language
             * ID: 300
             * Type: READER
             * 1- English
             * 2- French
             * 3- Spanish
             * 4- Portuguese
             * */

            if (value.Contains("(en"))
            {
                language = "en";
            }
            else if (value.Contains("(fr"))
            {
                language = "fr";
            }
            else if (value.Contains("(es"))
            {
                language = "es";
            }
            else if (value.Contains("por"))
            {
                language = "pt";
            }
            else
            {
                language = "en"; //default
            }

            return language;
        }

        /// <summary>
        /// Does nothing if the reader already reports the requested code. Otherwise it loads vars
        /// if they are empty, finds variable 300, and returns silently if that variable is absent.
        /// It maps the four codes to values 1 to 4; any other code leaves the value as read and
        /// still writes it back through SetVariable. Because GetLanguage returns an empty string on
        /// failure, a failed read never counts as a match here.
        /// </summary>
        public void SetLanguage(string language)
        {
            IConfigVariable langVar = null;

            if (GetLanguage() == language) { return; }

            if (vars == null || vars.Count < 1) { GetVariables(); }
            if (vars.Find(delegate(IConfigVariable n) { return n.ID == 300; }) != null) { langVar = vars.Find(delegate(IConfigVariable n) { return n.ID == 300; }); }
            else return;

            switch (language)
            {
                case "en": langVar.Value = "1"; break;
                case "fr": langVar.Value = "2"; break;
                case "es": langVar.Value = "3"; break;
                case "pt": langVar.Value = "4"; break;
            }

            SetVariable(langVar);
            return;
        }

        #endregion

        #region IReaderProfiles Members

        /// <summary>
        /// Returns the reply lines between the command and its trailing OK, split on CR. A failed
        /// send or a reply without the trailing OK calls connection_error and throws. An empty
        /// profile list comes back as null, not as an empty array.
        /// </summary>
        public string[] GetProfileList()
        {
            String returnVal;

            if (!_connection.Command("read_profiles\r", 500, out returnVal, 250))
            {
                connection_error();
                throw new Exception("sending command failed");
            }
            returnVal = returnVal.Trim();
            if (!returnVal.EndsWith("OK"))
            {
                connection_error();
                throw new Exception("Error in command read_profiles");
            }

            returnVal = returnVal.Remove(returnVal.Length - 2).Trim();

            // don't return empty list
            if (returnVal == "")
                return null;

            return returnVal.Split('\r');
        }

        /// <summary>
        /// idx is inserted unquoted. Success means OK appears anywhere in the reply.
        /// </summary>
        public bool LoadProfile(string idx)
        {
            String returnVal;
            string cmd = "open_profile " + idx + "\r";

            if (!_connection.Command(cmd, 500, out returnVal, 250))
            {
                return false;
            }

            return returnVal.Contains("OK");
        }

        /// <summary>
        /// An empty name sends a bare save_profile; otherwise the name is added in double quotes.
        /// Success again means OK anywhere in the reply.
        /// </summary>
        public bool SaveProfile(string p_name)
        {
            String returnVal;
            string cmd = "save_profile";
            if (p_name.Length > 0)
                cmd += " \"" + p_name + "\""; // add possible profile name
            cmd += "\r";

            if (!_connection.Command(cmd, 500, out returnVal, 250))
            {
                return false;
            }

            return returnVal.Contains("OK");
        }

        /// <summary>
        /// The profile name is sent unquoted, unlike SaveProfile, so it is passed to the reader
        /// exactly as given.
        /// </summary>
        public bool DeleteProfile(string name)
        {
            string ret;
            if (!_connection.Command("clear_profile " + name + "\r", 500, out ret, 250))
            {
                return false;
            }

            return ret.Contains("OK");
        }

        #endregion

        /// <summary>
        /// Upload timestamps for this reader take twelve digits, year, month, day, hour, minute and
        /// second, each two digits, with no separators.
        /// </summary>
        protected override string dorlavia_upload_timestamp_format(DateTime dt)
        {
            return dt.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// Lets the base class fill vars, then rewrites the first variable 309 that comes back as a
        /// byte array. Its value text gets a colon before every even position after the first, so
        /// "0011AABB" becomes "00:11:AA:BB". The entry is then replaced by a ValbelioConfigVariable
        /// typed MACAddress holding that text. Only the first match is changed, because of the
        /// break.
        /// </summary>
        public override IList<IConfigVariable> GetVariables()
        {
            base.GetVariables();
            for (int i = 0; i < vars.Count; i++)
            {
                DorlaviaConfigVariable v = (DorlaviaConfigVariable)vars[i];
                if (v.ID == 309 && v.Type == ConfigVariableType.ByteArray)
                {
                    string mac = "";
                    for (int j = 0; j < vars[i].Value.Length; j++)
                    {
                        if (j > 0 && j % 2 == 0) // every 8 bits
                            mac += ":";
                        mac += vars[i].Value[j];
                    }

                    vars[i] = new ValbelioConfigVariable(v, ConfigVariableType.MACAddress);
                    vars[i].Value = mac;
                    break;
                }
            }

            return vars;
        }

        /// <summary>
        /// Variables that GetBasicVariables copies into the "Reader Settings" group.
        /// </summary>
        readonly List<int> basic_var_ids = new List<int>(new[]
            {
                1, // Motherboard Results Output Signals
                329, // Motherboard Serial Communications Baud Rate
                336, // PC Interface Connection
                332, // Indicator Tone Output
                333, // Indicator Tone Volume
                306, // Clock and Timer
            });

        /// <summary>
        /// Variables that GetBasicVariables copies into the "Bluetooth Settings" group.
        /// </summary>
        readonly List<int> bluetooth_var_ids = new List<int>(new[]
            {
                303, // BT State
                309, // BT Peer Device
                335, // BT Serial Communication Baud Rate
                330, // BT Pin Code
                331, // Walan / BT LED Indication
            });

        /// <summary>
        /// Loads vars first if they are empty, then walks them in reader order, not in the order of
        /// the ID lists. Each variable found in basic_var_ids or bluetooth_var_ids gets a
        /// group-tagged copy made by CopyToGroup, and every other variable is left out.
        /// </summary>
        public override IList<IConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1) { GetVariables(); }

            List<IConfigVariable> basic_vars = new List<IConfigVariable>();

            foreach (DorlaviaConfigVariable v in vars)
            {
                if (basic_var_ids.Contains(v.ID))
                {
                    basic_vars.Add(DorlaviaConfigVariable.CopyToGroup(v, "Reader Settings"));
                }
                else if (bluetooth_var_ids.Contains(v.ID))
                {
                    basic_vars.Add(DorlaviaConfigVariable.CopyToGroup(v, "Bluetooth Settings"));
                }
            }

            return basic_vars;
        }

        /// <summary>
        /// Formats offered to callers. ApplyFormat handles FactoryDefaults with its own command and
        /// looks up every other entry in format_vars by reference.
        /// </summary>
        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[] {
                PredefinedConfigs.FactoryDefaults,
                PredefinedConfigs._15digit,
                PredefinedConfigs._16digit,
                PredefinedConfigs._iso_time,
                PredefinedConfigs._iso_notime,
                PredefinedConfigs._rs3x0_default,
                PredefinedConfigs._computer,
                PredefinedConfigs._tru_test15,
                PredefinedConfigs._tru_test16,
                PredefinedConfigs._zebra_printer,
                PredefinedConfigs._country_uruguay,
                PredefinedConfigs._country_us,
            };
        }

        /// <summary>
        /// Variable table 0, used when a format's var_index is 0. Its fourteen IDs are paired by
        /// position with that format's fourteen values, so the first value goes to 313 and the last
        /// to 326.
        /// </summary>
        static readonly int[] var_ids0 =
        {                   // 423hd? 422/422c 432/432c 420/421
            313, //EM4305    yes     no      no      no
            314, //TIRIS     yes     no      no      no
            315, //MIFARE    yes     no      no      no
            316, //RFID DESC?yes     no      no      no
            317, //ICODE-SLI yes     no      no      no
            318, //HITAG S   yes     no      no      no
            319, //AVID      yes     no      no      no
            320, //TI 2K     yes     no      no      no
            321, //DESIGNER? yes     no      no      no
            322, //ROXTEC    yes     no      no      no
            323, //UM        yes     no      no      no
            324, //TIRIS?    yes     no      no      no

            325, //HYBRID    no      no      no      no 
            326, //NONE      yes     yes     yes     yes
        };

        /// <summary>
        /// Variable table 1, with four IDs; the _computer format's four values pair with them by
        /// position.
        /// </summary>
        static readonly int[] var_ids1 =
        {          // 432/432c 420/421
            303,   //BT       no      no  
            330,   //BT       no      no      
            331,   //BT       no      no 
            335,   //BT       no      no 
                                           
       };

        /// <summary>
        /// Variable table 2, with sixteen IDs; the two _tru_test formats each supply sixteen values
        /// in this order.
        /// </summary>
        static readonly int[] var_ids2 =
        {          // 422/422/c
            303,   //BT       yes
            330,   //BT       yes   
            331,   //BT       yes
            
            313, //EM4305    yes
            314, //TIRIS     yes
            315, //MIFARE    yes
            316, //RFID DESC?yes
            317, //ICODE-SLI yes
            318, //HITAG S   yes
            319, //AVID      yes
            320, //TI 2K     yes
            321, //DESIGNER? yes
            322, //ROXTEC    yes
            323, //UM        yes
            324, //TIRIS?    yes

            // no HYBRID
            326, //NONE      yes
        };

        /// <summary>
        /// Variable table 3, with seventeen IDs; the _zebra_printer format supplies seventeen
        /// values, the first four going to 303, 335, 330 and 331 in that order.
        /// </summary>
        static readonly int[] var_ids3 =
        {          // 423hd? 
            303,   //BT       yes
            335,   //BT       yes
            330,   //BT       yes   
            331,   //BT       yes
            
            313, //EM4305    yes
            314, //TIRIS     yes
            315, //MIFARE    yes
            316, //RFID DESC?yes
            317, //ICODE-SLI yes
            318, //HITAG S   yes
            319, //AVID      yes
            320, //TI 2K     yes
            321, //DESIGNER? yes
            322, //ROXTEC    yes
            323, //UM        yes
            324, //TIRIS?    yes

            326, //NONE      yes
        };

        /// <summary>
        /// One predefined format: format is the key compared by reference in ApplyFormat, var_index
        /// selects var_ids0 to var_ids3, and var_values holds the text written to each of those
        /// variables by position.
        /// </summary>
        internal class DorlaviaPredefinedConfigVars
        {
            public ConfigIdCodeFormat format;
            public int var_index;
            public string[] var_values;
        }

        // Format codes using fields
        static DorlaviaPredefinedConfigVars[] format_vars =
        {
            new DorlaviaPredefinedConfigVars()
            {
                // The length of every entry's var_values must equal the length of its selected ID
                // table, here fourteen for table 0; otherwise ApplyFormat returns false before
                // writing anything.
                format = PredefinedConfigs._15digit,
                var_index = 0,
                var_values = new string[] {
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "5 (None)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "5 (None)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._16digit,
                var_index = 0,
                var_values = new string[] {
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "5 (None)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "4 (Space)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._iso_time,
                var_index = 0,
                var_values = new string[] {
                    "1",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "7 (STX)",
                    "4 (Numeric)",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "2 (Numeric)",
                    "5 (None)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._iso_notime,
                var_index = 0,
                var_values = new string[] {
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "7 (STX)",
                    "4 (Numeric)",
                    "1",
                    "1",
                    "1",
                    "1",
                    "1",
                    "2 (Numeric)",
                    "5 (None)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._rs3x0_default,
                var_index = 0,
                var_values = new string[] {
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "2 (L)",
                    "2 (Tiris)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "1 (ISO3166  Alphanumeric)",
                    "4 (Space)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._country_uruguay,
                var_index = 0,
                var_values = new string[] {
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "1 (#)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "5 (None)",
                    "2 (Retagging/User Code/Reserved)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._computer,
                var_index = 1,
                var_values = new string[] {
                    "1",
                    "0",
                    "1 (Slave)",
                    "\"1234\""
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._tru_test15,
                var_index = 2,
                var_values = new string[] {
                    "1",
                    "0",
                    "2",
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "5 (None)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "5 (None)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._tru_test16,
                var_index = 2,
                var_values = new string[] {
                    "1",
                    "0",
                    "2",
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "5 (None)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "4 (Space)",
                    "1"
                }
            },
            new DorlaviaPredefinedConfigVars()
            {
                format = PredefinedConfigs._zebra_printer,
                var_index = 3,
                var_values = new string[] {
                    "1",
                    "\"1234\"",
                    "0",
                    "2",
                    "0",
                    "1 (Formatted)",
                    "1 (Decimal)",
                    "5 (None)",
                    "3 (None)",
                    "0",
                    "0",
                    "0",
                    "0",
                    "1",
                    "2 (Numeric)",
                    "4 (Space)",
                    "1"
                }
            }
        };

        /// <summary>
        /// Factory defaults use a single load_defaults command. Any other format must be found in
        /// format_vars, or the method returns false. The entry's values are then written one vw
        /// command at a time, and the value text, label included, is sent as stored, for example
        /// "vw 314 1 (Formatted)". A var_index outside 0 to 3 keeps the initial var_ids0. Writing
        /// stops at the first failed send or missing OK, and the variables already written stay
        /// changed.
        /// </summary>
        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            string resp;

            if (id == PredefinedConfigs.FactoryDefaults)
            {
                return _connection.Command("load_defaults\r", 1000, out resp, 250) && resp.Contains("OK");
            }

            DorlaviaPredefinedConfigVars cfg = null;
            foreach (DorlaviaPredefinedConfigVars config in format_vars)
            {
                if (config.format == id)
                {
                    cfg = config;
                    break;
                }
            }

            if (cfg == null)
                return false;

            string cmd = "";
            int idx = 0;
            int[] var_ids = var_ids0;
            switch (cfg.var_index)
            {
                case 0:
                    var_ids = var_ids0;
                    break;
                case 1:
                    var_ids = var_ids1;
                    break;
                case 2:
                    var_ids = var_ids2;
                    break;
                case 3:
                    var_ids = var_ids3;
                    break;
            }
            if (var_ids.Length != cfg.var_values.Length)
                return false;
            foreach (int var_id in var_ids)
            {
                cmd = "vw ";
                // idx advances in step with the foreach, so var_ids[idx] is the current var_id and
                // cfg.var_values[idx] is its paired value.
                cmd += var_ids[idx] + " " + cfg.var_values[idx] + Char.ConvertFromUtf32(13); // 13 is CR
                if (!_connection.Command(cmd, 1500, out resp, 500))
                {
                    return false;
                }

                resp = resp.Trim();
                if (!resp.Contains("OK"))
                {
                    return false;
                }
                ++idx;
            }

            return true;
        }

        /// <summary>
        /// Offers two tasks: a confirmable action that sends fsh_format through format_filesystem,
        /// and an information task backed by get_reader_info.
        /// </summary>
        public override ReaderProtocol.Task[] ReaderTasks()
        {
            return new ReaderProtocol.Task[]
            {
                new ReaderProtocol.ActionTask(delegate() { format_filesystem("fsh_format\r"); }, "Format File System", "Formatting the file system will delete ALL sessions, and make them not recoverable."),
                new ReaderProtocol.InformationTask(get_reader_info, "Reader Information", ""),
            };
        }

        /// <summary>
        /// A firmware updater is offered only when the live connection is a ValbelioRS420USB; every
        /// other connection gets an empty array.
        /// </summary>
        public override IReaderReprogram[] Updateables()
        {
            if (_connection as ValbelioRS420USB != null)
            {
                return new IReaderReprogram[]
                {
                    new ValbelioRS420SWUpdate(this)
                };
            }
            else
            {
                return new IReaderReprogram[] { };
            }
        }

        #region Factory Programming Functions
        /// <summary>
        /// Uses Send rather than Command, so no reply is awaited; StartReprogram supplies the wait
        /// and the disconnect that follow.
        /// </summary>
        public void EnterBootloader()
        {
            _connection.Send("boot\r");
        }
        #endregion

        #region xReadDataEntryListHeaders

        /// <summary>
        /// Splits the reply on CR and LF, dropping empty pieces, and requires a line that is
        /// exactly OK, which is then removed; without it the result is null. Each line with four or
        /// more comma fields gives index, quoted name, quoted short name and an enabled flag, where
        /// only "1" means true. For example, 3,"Breed","BRD",1 becomes list 3, Breed, BRD, enabled.
        /// An empty name or short-name field discards the whole result as null, and lines with
        /// fewer fields are skipped.
        /// </summary>
        public List<DataEntryList> GetDataEntryListHeaders()
        {
            List<DataEntryList> l = new List<DataEntryList>();

            string s;
            //This Gets the headers for all data entry lists on the reader
            if (!_connection.Command("read_de_headers\r", 2000, out s, 250))
                return null;

            List<String> lines = new List<String>(s.Split(new char[] { '\r', '\n' },StringSplitOptions.RemoveEmptyEntries));

            if (lines.Contains("OK"))// remove OK part of list to ensure no issues
                lines.Remove("OK");
            else
                return null;

            foreach (String line in lines)
            {
                string[] it = line.Split(new char[] { ',' });
                if (it.Length >= 4)
                {
                    //Confirm that everything was valid
                    //name length is not 0
                    //short_name is not 0
                    string name = it[1];
                    if (name.Length > 0)
                    {
                        name = name.Trim(new char[] { '"' });
                    }
                    else
                        return null;
                    string short_name = it[2];
                    if (short_name.Length > 0)
                    {
                        short_name = short_name.Trim(new char[] { '"' });
                    }
                    else
                        return null;

                    l.Add(new DataEntryList(int.Parse(it[0]), name, short_name, it[3].Equals("1")));
                }
            }

            return l;
        }

        #endregion

        #region xCreateDataEntryList
        /// <summary>
        /// Creates the list by name and short name, then adds each entry under list.Index, which
        /// comes from the object passed in, not from the create reply. A create reply without OK
        /// returns false before any items are sent.
        /// </summary>
        public bool CreateDataEntryList(DataEntryList list)
        {
            string resp;

            if (!_connection.Command(String.Format("create_de_list \"{0}\" \"{1}\"\r", list.Name, list.ShortName), 2000, out resp, 250))
                return false;

            if (resp.IndexOf("OK") < 0)
                return false;

            //This will add all the der items to the list
            foreach (string it in list.DataEntries)
            {
                // The first item the reader does not take makes the list incomplete.
                if (!AddDataEntryItem(list.Index, it))
                    return false;
            }

            return true;
        }

        #endregion

        #region read_deList
        /// <summary>
        /// Requires an exact OK line like GetDataEntryListHeaders, but then reads only the first
        /// remaining line, splitting it on commas and stripping quotes, so "Angus","Hereford" gives
        /// Angus and Hereford. A reply with nothing but OK yields an empty list, while a failure
        /// yields null.
        /// </summary>
        public List<string> ReadDataEntryList(Int32 liste_index)
        {
            List<String> aList = new List<String>();
            string s;

            if (!_connection.Command(String.Format("read_de_list {0}\r", liste_index), 2000, out s, 250))
                return null;

            List<String> lines = new List<String>(s.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            if (lines.Contains("OK"))
                lines.Remove("OK");
            else
                return null;

            if (lines.Count > 0)
            {
                aList.AddRange(lines[0].Split(new char[] { ',' }));
            }

            for (int j = 0; j < aList.Count; ++j)
            {
                aList[j] = aList[j].Trim(new char[] { '"' });
            }

            return aList;
        }
        #endregion

        #region xAddDerItem
        /// <summary>
        /// The item is sent inside double quotes after the list index. Success means OK anywhere in
        /// the reply.
        /// </summary>
        public bool AddDataEntryItem(int liste_index, string item)
        {
            string val;
            if (!_connection.Command(String.Format("add_de {0} \"{1}\"\r", liste_index, item), 2000, out val, 250))
                return false;

            return val.Contains("OK");
        }
        #endregion

        #region xClearAllDer
        /// <summary>
        /// Removes all data entry lists with one command. Success means OK anywhere in the reply.
        /// </summary>
        public bool ClearDataEntryLists()
        {
            string val;
            if (!_connection.Command("clear_de_lists\r", 2000, out val, 250))
                return false;

            return val.Contains("OK");
        }
        #endregion

        #region xListeOutput

        /// <summary>
        /// Appends each index after the command, separated by spaces, so {1, 3} sends set_de_list 1
        /// 3; an empty array sends the bare command.
        /// </summary>
        public bool SetActiveDataEntryLists(Int32[] active_list)
        {
             string val;
            String cmd = "set_de_list";
            for (int i = 0; i < active_list.Length; ++i)
            {
                cmd = cmd + " "+active_list[i];
            }
            cmd = cmd + "\r";

            if (!_connection.Command(cmd, 2000, out val, 250))
                return false;

            return val.Contains("OK");
        }
        #endregion

        #region xDerState
        /// <summary>
        /// Backed by reader variable 344. The getter is true only when the untrimmed reply begins
        /// with OK(1), so a failed read looks the same as disabled. The setter writes 1 or 0.
        /// </summary>
        public bool DataEntryEnabled
        {
            get
            {
                string resp;
                if (!_connection.Command("vr 344\r", 2000, out resp, 250))
                    return false;

                return resp.StartsWith("OK(1)");
            }
            set
            {
                string resp;
                // A setter cannot return false, so a failed write throws.
                if (!_connection.Command(String.Format("vw 344 {0}\r", (value ? "1" : "0")), 2000, out resp, 250) || !resp.Contains("OK"))
                    throw new Exception("vw 344 command failed");
            }
        }
        #endregion

        #region xGetSessionNames
        /// <summary>
        /// Parsed exactly like ReadDataEntryList: an exact OK line is required, then the first
        /// remaining line is comma-split and unquoted, and an OK-only reply gives an empty list.
        /// </summary>
        public List<string> GetSessionNames()
        {
            List<String> slist = new List<String>();
            string s;

            if (!_connection.Command("get_session_names\r", 2000, out s, 250))
                return null;

            List<String> lines = new List<String>(s.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            if (lines.Contains("OK"))
                lines.Remove("OK");
            else
                return null;

            if (lines.Count > 0)
            {
                slist.AddRange(lines[0].Split(new char[] { ',' }));
            }

            for (int j = 0; j < slist.Count; ++j)
            {
                slist[j] = slist[j].Trim(new char[] { '"' });
            }

            return slist;
        }

        #endregion

        #region xAddSessionName
        /// <summary>
        /// The name is sent inside double quotes. Success means OK anywhere in the reply.
        /// </summary>
        public bool AddSessionName(string item)
        {
            string val;
            if (!_connection.Command(String.Format("add_session_name \"{0}\"\r", item), 2000, out val, 250))
                return false;

            return val.Contains("OK");
        }
        #endregion

        #region xClearAllSessionNames
        /// <summary>
        /// Removes every stored session name with one command. Success means OK anywhere in the
        /// reply.
        /// </summary>
        public bool ClearSessionNames()
        {
            string val;
            if (!_connection.Command("clear_session_names\r", 2000, out val, 250))
                return false;

            return val.Contains("OK");
        }
        #endregion
    }

    /// <summary>
    /// Implements the reflashing of the units firmware
    /// </summary>
    public class ValbelioRS420SWUpdate : IReaderReprogram
    {
        public override string Name { get { return "Firmware"; } }

        /// <summary>
        /// VID and PID are passed, with true, to the HIDBootLoader.Form1 constructor in
        /// StartReprogram.
        /// </summary>
        private const int VID = 9701;
        private const int PID = 1;

        ValbelioRS420 reader;
        /// <summary>
        /// Picks the firmware folder from the model text: a name beginning with EID or DTR gets its
        /// own folder, and every other model falls back to the RS420 folder. Each read goes through
        /// the reader's DeviceName property.
        /// </summary>
        public override string FolderName
        {
            get
            {
                // return different firmware update folder for different units
                if (reader.DeviceName.StartsWith("EID"))
                    return "ValbelioEID8500";
                else if (reader.DeviceName.StartsWith("DTR"))
                    return "ValbelioDTR5";
                else
                    return "ValbelioRS420";
            }
        }

        public ValbelioRS420SWUpdate(ValbelioRS420 unit)
        {
            reader = unit;
        }

        public override string GetCurrentVersion()
        {
            return reader.SoftwareVersion;
        }

        public override System.Collections.Generic.IComparer<string> VersionComparer()
        {
            return new VersionStringCompare(0); // only use the first element of a version string
        }

        /// <summary>
        /// Order matters here. The reader is sent the boot command, given 2000 ms, and disconnected
        /// before the bootloader dialog opens with the chosen file. A null reader skips those steps
        /// and goes straight to the dialog. The form is disposed once the modal dialog closes, and
        /// only DialogResult.OK counts as success.
        /// </summary>
        public override bool StartReprogram(string filename)
        {
            HIDBootLoader.Form1 f1;

            if (reader != null)
            {
                reader.EnterBootloader();
                Thread.Sleep(2000);
                reader.Disconnect(false);
            }

            f1 = new HIDBootLoader.Form1(VID, PID, true);
            f1.filename = filename;
            DialogResult result = f1.ShowDialog();
            f1.Dispose();
            return (result == DialogResult.OK);
        }
    }

    /// <summary>
    /// Implements the DORLAVIA less confident config var
    /// </summary>
    public class ValbelioConfigVariable : DorlaviaConfigVariable
    {
        /// <summary>
        /// Copies every setting through the base copy constructor and then overwrites only _type;
        /// GetVariables uses this to present variable 309 as a MAC address.
        /// </summary>
        public ValbelioConfigVariable(DorlaviaConfigVariable copy, ConfigVariableType new_type)
            : base(copy)
        {
            _type = new_type;
        }
    }
}
