/*
 * Drives the GPR+ reader through its text command set, built on the RS420 protocol class.
 * Identity, model and version strings come from cached_ri_value. Memory use is read from
 * configuration variable 306 and the 'memory' command, and all stored tags are presented as a
 * single session. The Bluetooth members read the reader's own address, reset its radio and run a
 * discovery scan that collects address and name pairs. GetBasicVariables turns the cached
 * configuration into translated copies sorted into a basic group and an advanced group.
 */
using System;
using System.Collections.Generic;
using GarlaFen.Localization;
using System.Text.RegularExpressions;
using Util;

namespace GarlaFen
{
    /// <summary>
    /// GPR+ protocol
    /// </summary>
    public class ValbelioGprPlus : ValbelioRS420, IReaderClock, IReaderDeleteFile, IReaderBluetooth, IReaderLocalizable
    {
        /// <summary>
        /// The accepted replies to the 'id' command. test_connection compares the trimmed reply to
        /// these for exact equality, so extra text around the unit id makes the probe fail.
        /// </summary>
        private readonly string[] unit_ids = new string[] { "UNITID(GPR+)", "UNITID(UWSR+)" };
        /// <summary>
        /// Ids shown in the basic settings group. The next list feeds the advanced group, and
        /// cached variables that are in neither list are left out of GetBasicVariables.
        /// </summary>
        private readonly List<int> basic_var_ids = new List<int>(new int[] { 1, 4, 303, 306, 338 });
        private readonly List<int> advanced_var_ids = new List<int>(new int[] { 92, 313, 342, 331, 309, 335, 330 });
       
        #region Overriden Read-Only properties

        /// <summary>
        /// ProtocolName
        /// </summary>
        public override string ProtocolName
        {
            get { return "Valbelio GPR+"; }
        }

        /// <summary>
        /// Device Id
        /// </summary>
        /// <returns></returns>
        public override string DeviceID
        {
            get { return cached_ri_value("Serial"); }
        }

        /// <summary>
        /// Device Name
        /// </summary>
        /// <returns></returns>
        public override string DeviceName
        {
            get { return cached_ri_value("Model"); }
        }



        /// <summary>
        /// Firmware Version
        /// </summary>
        public override string SoftwareVersion
        {
            get { return cached_ri_value("FW version"); }
        }
                
        /// <summary>
        /// Hardware Version
        /// </summary>
        public override string HardwareVersion
        {
            get { return cached_ri_value("P/N"); }
        }



        #endregion

        #region Reader Memory

        /// <summary>
        /// Get number of total tag in the Reader memory and max capacity in format xxx/yyy
        /// </summary>
        public override string MemoryLevel
        {
            get
            {
                string mem_status;
                // Variable 306 is read from the reader only when the cache is empty. If the cache
                // is filled but lacks 306, the property returns an empty string without querying.
                if (vars == null || vars.Count < 1)
                {
                    if (!GetVariable(306, out mem_status))
                    {
                        return string.Empty;
                    }
                }
                else
                {

                    if (vars.Find(n => n.ID == 306) != null)
                    {
                        mem_status = vars.Find(n => n.ID == 306).Value;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                // Any '1' in the variable's value makes the property return an empty string
                // without asking for counts. Only other values lead to the 'memory' query.
                if (!mem_status.Contains("1"))
                {
                    // get memory status -> e.g '3999/5000'
                    string mem_string;
                    if (!_connection.Command("memory" + "\r", 500, out mem_string, 250))
                    {
                        connection_error();
                        return string.Empty;
                    }
                    // 'OK 0 (367/5000)' means, 367 tag in memory, and 5000 max capacity
                    // 'OK 0 (0/5000)' means, 0 tag in memory, and 5000 max capacity
                    if (mem_string.Contains("OK"))
                    {
                        // Takes the text between the first '(' and the first ')'. In 'OK 0
                        // (367/5000)' these sit at positions 5 and 14, so the length is 14 - 5 - 1
                        // = 8.
                        return mem_string.Substring(mem_string.IndexOf('(') + 1, (mem_string.IndexOf(')') - mem_string.IndexOf('(')) - 1);
                    }
                }
                return string.Empty;

            }
        }

        public bool TimeStamp
        {
            get
            {
                // The result is true only when variable 313 reads exactly '1'; a failed read or a
                // missing entry gives false.
                if (vars == null || vars.Count < 1)
                {
                    string enabled;
                    return GetVariable(313, out enabled) && enabled.Equals("1");
                }
                else
                {
                    if (vars.Find(n => n.ID == 313) != null)
                    {
                        int index = vars.FindIndex(n => n.ID == 313);
                        return vars[index].Value.Equals("1");
                    }
                    return false;
                }
            }
        }

        #endregion

        #region Private Functions

        protected override bool test_connection(IReaderConnection connection)
        {
            string resp;
            if (!connection.Command("id\r", 500, out resp, 250))
            {
                return false;
            }
            return (new List<string>(unit_ids).Contains(resp.Trim()));
        }

        /// <summary>
        ///The GPR+ should always authenticates
        /// </summary>
        /// <returns></returns>
        public override bool GetAuth()
        {
            return true;
        }

        /// <summary>
        /// convert MemoryLevel string into integer
        /// </summary>
        /// <returns></returns>
        private int GetTagCount()
        {
            int count = 0;
            try
            {
                // The count is the part before '/', so '367/5000' gives 367. An empty MemoryLevel
                // or non-numeric text fails in int.Parse, and the catch turns that into 0.
                count = int.Parse(MemoryLevel.Split('/')[0]);
            }
            catch
            {
                count = 0;
            }
            return count;
        }

        public override ReaderFile[] GetFileList()
        {
            List<ReaderFile> files = new List<ReaderFile>();
            // All stored tags are reported as one file with id '1', whose size is the current tag
            // count.
            files.Add(new ReaderFile("Session " + "1", "1", null, GetTagCount()));
            return files.ToArray();
        }

        /// <summary>
        /// Clear memory
        /// </summary>
        public override bool ClearMemory()
        {
            string str;
            // Clearing all sessions is allowed two minutes to reply. A failed command is reported
            // through connection_error, while a reply that does not start with OK just returns
            // false.
            if (!_connection.Command("clear_session all" + "\r", 120000, out str, 250))
            {
                connection_error();
                return false;
            }
            str = str.Trim();
            if (!str.StartsWith("OK"))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Reader Bluetooth
        /// <summary>
        /// Get Bluetooth MAC Address
        /// </summary>
        public string BluetoothAddress
        {
            get
            {
                string str;
                // A failed command is reported through connection_error and yields an empty
                // string, as does a reply that contains no address.
                if (!_connection.Command("bt_addr\r", 500, out str, 250))
                {
                    connection_error();
                    return string.Empty;
                }
                str = str.Trim();
                // Regex verifies if it is a valid Bluetooth Address
                var myRegex = new Regex("[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}");
                // The pattern has no anchors, so any reply containing six colon-separated hex pairs
                // is returned whole.
                if (myRegex.IsMatch(str))
                {
                    return str;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reset Bluetooth
        /// Ends Bluetooth connection and restarts local Bluetooth device
        /// </summary>
        public void BluetoothReset()
        {
            string str;
            // The command's result and reply are both ignored.
            _connection.Command(">bt_reset\r", 100, out str, 250);
        }

        /// <summary>
        /// Bluetooth Discovering
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> BluetoothDiscover()
        {
            string response;
            Dictionary<string, string> devices = new Dictionary<string, string>();
            send_task_message("Starting Bluetooth discovering...");
            _connection.Command("bt_discover\r", 1000, out response, 250);
            // The reader first acknowledges with a line containing 'Discovering'. Without that
            // line the scan counts as failed and null is returned.
            if (!response.Trim().Contains("Discovering"))
            {
                send_task_message("Failed to Bluetooth discovering");
                return null;
            }

            response = string.Empty;
            send_task_message("Discovering...");

            // Results are read under the connection lock and accumulated until a reply containing
            // 'OK' ends the scan.
            using (ConnectionLock access = _connection.LockAccess())
            {
                // get response from reader
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                while (!response.Contains("OK"))
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        response += _connection.ReceivedString();
                    }
                    else
                    {
                        // The 60-second limit is checked only while no data is waiting, and each
                        // empty poll sleeps 500 ms.
                        if (sw.ElapsedMilliseconds > 60000)
                        {
                            send_task_message("No response from reader");
                            return null;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            // Each line is examined on its own. Lines without an address followed by a comma are
            // skipped, and the pattern may match anywhere in a line.
            string[] discoveredDevices = response.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string discoveredDevice in discoveredDevices)
            {
                var myRegex = new Regex("([0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}),(.*)");
                Match match = myRegex.Match(discoveredDevice);
                if (myRegex.IsMatch(discoveredDevice))
                {
                    // Key is the address and value the name with quotes trimmed; an address
                    // listed twice keeps its last name.
                    devices[match.Groups[1].Value] = match.Groups[2].Value.Trim(new char[] { '"' });
                }

            }
            return devices;
        }

        #endregion

        #region IReaderConfig Interface

        /// <summary>
        /// GetBasicVariables
        /// </summary>
        /// <returns></returns>
        public override IList<IConfigVariable> GetBasicVariables()
        {
            // Fills the cache first if it is empty.
            if (vars == null || vars.Count < 1)
            {
                GetVariables();
            }

            List<IConfigVariable> basicVariables = new List<IConfigVariable>();
            // Each cached entry is cast to DorlaviaConfigVariable and copied, so translating names
            // and options never changes the cached variables.
            foreach (DorlaviaConfigVariable readVar in vars)
            {
                string label;
                DorlaviaConfigVariable copyVar = new DorlaviaConfigVariable(readVar);
                label = TranslationsWrapper.GetLabel("GprPlus_Config" + copyVar.ID);
                // A translation keyed 'GprPlus_Config' plus the id replaces the name; when there
                // is no translation, the original name is kept.
                copyVar.Name = (label == null) ? readVar.Name : label;

                // if ENUMERATE, be ready to translate to xx(name) format  
                if (readVar.IsEnumerate)
                {
                    // The options are copied before the copy's map is cleared, so the loop can
                    // still see the untranslated texts it must look for in the current value.
                    Dictionary<int, string> options = new Dictionary<int, string>(readVar.Options);
                    copyVar.Options.Clear();
                    foreach (KeyValuePair<int, string> item in options)
                    {
                        // Option labels are keyed 'GprPlus_Config<id>_Option<index>' and fall back
                        // to the untranslated text. When the current value contains an option's
                        // original text, the value is rewritten as 'index (label)'.
                        string name = TranslationsWrapper.GetLabel("GprPlus_Config" + copyVar.ID + "_Option" + item.Key);
                        name = (name == null) ? item.Value : name;

                        // *** translate option NAME ***
                        copyVar.AddOption(item.Key, name);

                        // *** translate CURRENT VALUE ***
                        //check if current value is the same as in the options
                        if (copyVar.Value.Contains(item.Value))
                        {
                            // from x(name) to be xx(translated name)
                            copyVar.Value = item.Key + " (" + name + ")";
                        }
                    }
                }

                // Only ids in the basic or advanced lists are returned, each as a copy placed in
                // its group; other cached ids are dropped.
                if (basic_var_ids.Contains(readVar.ID))
                {
                    basicVariables.Add(DorlaviaConfigVariable.CopyToGroup(copyVar, Translations.GprPlus_Group_Basic_Settings));
                }
                else if (advanced_var_ids.Contains(readVar.ID))
                {
                    basicVariables.Add(DorlaviaConfigVariable.CopyToGroup(copyVar, Translations.GprPlus_Group_Advanced_Settings));
                }
            }
            return basicVariables;
        }
        /// <summary>
        /// Updateables
        /// </summary>
        /// <returns></returns>
        public override IReaderReprogram[] Updateables()
        {
            // Firmware update is listed only for the USB connection class; other links get an
            // empty array.
            if (_connection is ValbelioGprPlusUSB)
                return new IReaderReprogram[] { new ValbelioGprPlusSWUpdate(this) };
            return new IReaderReprogram[0];
        }
        #endregion
    }
}
