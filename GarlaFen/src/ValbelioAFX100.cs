/*
 * Drives the AFX-100 handheld reader over the legacy protocol and adds clock access and reader
 * configuration. Clock values go through the base class's single-letter GetParam and SetParam
 * commands. Settings are read with '+vr id' and written with '+vw id value'. Values that are read
 * are kept as AFX100ConfigVariable objects in the vars list, which acts as a cache: GetVariables
 * empties and refills it, GetVariable(int, out) answers from it when it can, and SetVariable
 * updates an entry only after the reader replies OK.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GarlaFen
{
    public class ValbelioAFX100 : ValbelioLegacyProtocol, IReaderClock, IReaderConfig
    {
        /// <summary>
        /// GetVariables resets this to an empty dictionary. GroupName returns null for any id it
        /// does not hold.
        /// </summary>
        protected Dictionary<string, string> group_names;

        #region Overrided Read-only Properties

        public override string ProtocolName
        {
            get { return "Valbelio AFX-100"; }
        }

        #endregion

        #region Private member functions

        protected override bool test_connection(IReaderConnection connection)
        {
            string response;
            // This is the identification probe. The reader is accepted only when its reply to 'V'
            // contains the model string.
            if (!connection.Command("V" + "\r", 500, out response, 250))
            {
                return false;
            }
            if (response.Contains("Valbelio AFX-100"))
            {
                return true;
            }
            return false;
        }

        public override object CurrentFileID()
        {
            return null;
        }

        public override string DeviceID
        {
            get
            {
                string res;
                if (!_connection.Command("+Serial" + "\r", 500, out res, 250))
                {
                    return null;
                }

                // Trim removes dashes only at the two ends, so a dash inside the serial is kept.
                if (!res.Contains("-")) return null;

                return res.Trim('-');  // e.g. '-7587878'
            }
        }
        public override string DeviceName
        {
            get { return "Valbelio AFX-100"; }
        }

        #endregion

        #region IReaderClock Interface

        public bool GetClock(ref DateTime dt)
        {
            string date = GetParam("d");
            string time = GetParam("t");
            // GetParam returns an empty string when the command fails or the 'D-' or 'T-' marker
            // is missing, and that ends the read here.
            if (time == string.Empty || date == string.Empty) return false;

            date = date.Trim().Replace("/", "");
            if (date.Length < 6) return false;

            time = time.Replace(":", "");
            if (time.Length < 6) return false;

            // The first six digits of each string are read in pairs: year, month and day from the
            // date, and hour, minute and second from the time, with '20' put in front of the year.
            // For time '13:45:09', the digits '134509' give 13, 45 and 9. Non-digit text makes
            // int.Parse throw and an out-of-range field makes the DateTime constructor throw;
            // neither is caught.
            dt = new DateTime(int.Parse("20" + date.Substring(0, 2)),
                                int.Parse(date.Substring(2, 2)),
                                int.Parse(date.Substring(4, 2)),
                                int.Parse(time.Substring(0, 2)),
                                int.Parse(time.Substring(2, 2)),
                                int.Parse(time.Substring(4, 2)));
            return true;
        }

        public bool SetClock(DateTime dt)
        {
            string date = dt.ToString("yyMMdd");
            string time = dt.ToString("HHmmss");

            // The reader echoes the value after 'D-'. The write counts only if that echo, with
            // slashes removed, equals the six digits sent. The date is written first, and a
            // rejected date means the time is never sent.
            if (SetParam("D", date).Replace("/", "") != date)
            {
                connection_error();
                return false;
            }
            if (SetParam("T", time).Replace(":", "") != time)
            {
                connection_error();
                return false;
            }
            return true;
        }
        #endregion

        #region IReaderConfig Interface

        protected List<IConfigVariable> vars = new List<IConfigVariable>();

        /// <summary>
        /// GetVariables fetches these ids and GetBasicVariables files them under reader settings.
        /// Each id must exist in the AFX100ConfigVariable table, or the constructor throws.
        /// </summary>
        private readonly List<int> basic_var_ids = new List<int>(new int[] { 4, 200, 201, 202, 204, 205, 206 });
        private readonly List<int> bluetooth_var_ids = new List<int>(new int[] { });

        /// <summary>
        /// Rebuilds the cache from scratch. Once it is emptied, every GetVariable(int, out) call
        /// misses the cache and queries the reader. Ids whose query fails are simply left out of
        /// the list.
        /// </summary>
        public virtual IList<IConfigVariable> GetVariables()
        {
            if (vars != null)
            {
                vars.Clear();
            }
            vars = new List<IConfigVariable>();
            group_names = new Dictionary<string, string>();
            string val;
            foreach (var item in basic_var_ids)
            {
                GetVariable(item, out val);
            }
            return vars;
        }

        public IList<IConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1)
            {
                GetVariables();
            }

            List<IConfigVariable> basicVariables = new List<IConfigVariable>();
            // The cast assumes that every cached entry is an AFX100ConfigVariable, which holds for
            // entries added by GetVariable(int, out). The returned items are group copies, so
            // editing them leaves the cache unchanged.
            foreach (AFX100ConfigVariable readVar in vars)
            {
                if (basic_var_ids.Contains(readVar.ID))
                {
                    basicVariables.Add(AFX100ConfigVariable.CopyToGroup(readVar, GarlaFen.Localization.Translations.AFX100_ReaderSettings));
                }
                else if (bluetooth_var_ids.Contains(readVar.ID))
                {
                    basicVariables.Add(AFX100ConfigVariable.CopyToGroup(readVar, GarlaFen.Localization.Translations.AFX100_BluetoothSettings));
                }
            }
            return basicVariables;
        }


        public bool GetVariable(IConfigVariable var)
        {
            string response;
            string commandString = "+vr" + " " +
                                            (var.ID).ToString()
                                            + "\r";

            try
            {
                if (_connection.Command(commandString, 2000, out response, 250))
                {
                    if (!response.Trim().StartsWith("OK"))
                    {
                        return false;
                    }
                    // Strips the leading 'OK' and the space after it, then any trailing ')': a
                    // reply of 'OK 2' yields '2'. Unlike the overload below, this one neither
                    // reads nor fills the cache.
                    var.Value = response.Trim().Remove(0, 3).Trim(new[] { ')' });
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception from the command or from parsing is reported through
                // connection_error and rethrown with the method name in its message.
                connection_error();
                throw new Exception("GetVariable() response error " + e.Message);
            }
            return false;
        }

        public bool GetVariable(int varId, out string value)
        {
            string response;
            string commandString = "+vr" + " " +
                                            varId.ToString()
                                            + "\r";

            // A cached entry is returned without contacting the reader. After the first read, the
            // value only changes through SetVariable or a new GetVariables call.
            if (vars != null)
            {
                IConfigVariable readVar = vars.Find(n => n.ID == varId);
                if (readVar != null)
                {
                    value = readVar.Value;
                    return true;
                }
            }

            try
            {
                if (_connection.Command(commandString, 2000, out response, 250))
                {
                    response = response.Trim();
                    if (!response.Trim().StartsWith("OK"))
                    {
                        value = string.Empty;
                        return false;
                    }

                    // The constructor expands an enumerated index into 'index (text)', so the
                    // expanded form is what gets returned and cached. An id missing from the table
                    // throws inside the constructor and surfaces as the wrapped exception below.
                    AFX100ConfigVariable newVar = new AFX100ConfigVariable(varId, response.Remove(0, 3).Trim(new[] { ')' }));
                    value = newVar.Value;
                    vars.Add(newVar);
                    return true;
                }
            }
            catch (Exception e)
            {
                connection_error();
                throw new Exception("GetVariable() response error " + e.Message);
            }
            value = string.Empty;
            return false;

        }


        public string GroupName(string group_id)
        {
            if (group_names != null && group_names.ContainsKey(group_id))
                return group_names[group_id];
            return null;
        }

        /// <summary>
        /// Similar to GetVariable
        /// </summary>
        public bool SetVariable(IConfigVariable var)
        {
            string response;
            string commandString;

            string inputVal = var.Value;

            // Enumerated values are stored as 'index (text)', but the reader takes the bare index,
            // so only the first run of digits is sent: '2 (Espanõl)' becomes '2'. Values of other
            // types are sent unchanged.
            if (var.Type == ConfigVariableType.Enumerate)
            {
                Regex myRegex = new Regex("([0-9]{1,})");
                Match match = myRegex.Match(var.Value);
                if (myRegex.IsMatch(var.Value))
                {
                    inputVal = match.Groups[0].Value;
                }
            }
            commandString = "+vw" + " " +
                                            var.ID.ToString()
                                            + " " + inputVal + "\r";

            // Holds the cached entry's position for this id, or -1 when the id is not cached. If
            // the id appears more than once, the last position wins.
            int index = -1;
            if (vars != null && vars.Count > 0)
            {
                foreach (IConfigVariable var2 in vars)
                {
                    if (var2.ID == var.ID)
                    {
                        index = vars.IndexOf(var2);
                    }
                }
            }

            try
            {
                if (_connection.Command(commandString, 2000, out response, 500))
                {
                    if (!response.Trim().StartsWith("OK"))
                    {
                        return false;
                    }
                    // The cache takes the new value only once the reader has accepted it.
                    if (index != -1)
                    {
                        // The cached entry receives the caller's full text, such as '2 (Espanõl)',
                        // not just the digits that were sent.
                        vars[index].Value = var.Value;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                connection_error();
                throw new Exception("SetVariable() response error " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Only the ISO-with-timestamp format is offered for this reader.
        /// </summary>
        public ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[] { PredefinedConfigs._iso_time };
        }

        public bool ApplyFormat(ConfigIdCodeFormat id)
        {
            // FactoryDefaults succeeds when the command is sent; the advertised _iso_time format
            // is the ID Code Format variable's first option.
            if (id == PredefinedConfigs.FactoryDefaults)
            {
                string response;
                return _connection.Command("+Default" + "\r", 1500, out response, 250);
            }
            if (id == PredefinedConfigs._iso_time)
            {
                // The constructor expands '0' to its option text and SetVariable reduces it back
                // to '0', so the reader receives '+vw 204 0'.
                return SetVariable(new AFX100ConfigVariable(204, "0"));
            }
            return false;
        }
        #endregion
        

        /// <summary>
        /// Firmware update is listed only when the reader is reached through the USB connection
        /// class; any other link gets an empty array.
        /// </summary>
        public override IReaderReprogram[] Updateables()
        {
            if(_connection is ValbelioAFX100USB)
                return new IReaderReprogram[] { new ValbelioAFX100SWUpdate(this) };
            return new IReaderReprogram[0];

        }

        /// <summary>
        /// Sends the bootloader command with Send and does not wait for or check any reply.
        /// </summary>
        public void EnterBootloader()
        {
            _connection.Send(">Boot" + "\r");
        }
    }
}
