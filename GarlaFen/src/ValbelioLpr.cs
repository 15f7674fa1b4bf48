/*
 * Drives a reader through text commands on the shared _connection. The reader is accepted when
 * "+++" and then "id" succeed and the trimmed id reply is in unit_ids. Identity comes from
 * cached_ri_value. The memory level and tag count come from variable 306 and the "memory" command.
 * The reader is shown as one session. Bluetooth handling sends bt_ commands and parses
 * colon-separated addresses from the replies. Configuration variables cached in vars are
 * relabelled through TranslationsWrapper and sorted into reader or Bluetooth groups. Firmware
 * updates are offered only over a ValbelioLprUSB connection, through ValbelioLprSWUpdate and a
 * bootloader dialog.
 */
using System;
using System.Collections.Generic;
using InTheHand.Net.Sockets;
using System.IO.Ports;
using GarlaFen.Localization;
using InTheHand.Net;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using Util;
using HIDBootLoader;
using System.Net.Sockets;

namespace GarlaFen
{
    public class ValbelioLpr : DorlaviaProtocol, IReaderConfig, IReaderBluetooth
    {
        #region Base
        public override string ProtocolName
        {
            get { return "Valbelio LPR"; }
        }

        override public string DeviceID
        {
            get { return cached_ri_value("Serial"); }
        }

        override public string DeviceName
        {
            get { return cached_ri_value("Model"); }
        }

        override public string SoftwareVersion
        {
            get { return cached_ri_value("FW version"); }
        }

        override public string HardwareVersion
        {
            get { return cached_ri_value("P/N"); }
        }

        public override string MemoryLevel
        {
            // Variable 306 is read from the vars cache when it has been filled, otherwise straight
            // from the reader. If 306 is missing or cannot be read, the result is empty.
            get
            {
                string result;

                if (vars == null || vars.Count < 1)
                {
                    if (!GetVariable(306, out result)) 
                        return string.Empty;
                }
                else
                {
                    if (vars.Find(n => { return n.ID == 306; }) != null)
                        result = vars.Find(n => { return n.ID == 306; }).Value;
                    else return string.Empty;
                }

                // The "memory" command is sent only when the value of 306 contains no '1'. In
                // every other case the property returns an empty string.
                if (!result.Contains("1"))
                {
                    if (!_connection.Command("memory\r", 500, out result))
                    {
                        connection_error();
                        return string.Empty;
                    }
                    else
                    {
                        // The text between the first '(' and the first ')' is returned. For
                        // example, a reply "OK (12/1000)" yields "12/1000". A reply without "OK"
                        // falls through to an empty string.
                        if (result.Contains("OK"))
                            return result.Substring(result.IndexOf('(')+1, result.IndexOf(')')-result.IndexOf('(')-1);
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// These are the replies to "id" that test_connection accepts, compared after Trim.
        /// </summary>
        readonly string[] unit_ids = new string[]{"UNITID(LPR)"};
        protected override bool test_connection(IReaderConnection connection)
        {
            string result;

            // Only the success of this 100 ms exchange is checked. Its reply text is overwritten
            // by the "id" reply.
            if (!connection.Command("+++\r", 100, out result))
                return false;

            if (!connection.Command("id\r", 500, out result))
                return false;

            List<string> valid_responses = new List<string>(unit_ids);
            return valid_responses.Contains(result.Trim());
        }

        public override bool GetAuth()
        {
            return true;
        }

        /// <summary>
        /// Parses the part of MemoryLevel before the first '/'. For example, "12/1000" gives 12. An
        /// empty or non-numeric level throws inside the try and gives 0.
        /// </summary>
        int GetTagCount()
        {
            // Get the memory level
            int count = 0;
            try
            {
                count = Int32.Parse(this.MemoryLevel.Split('/')[0]);
            }
            catch{ count = 0; }
            
            return count;
        }

        public override ReaderFile[] GetFileList()
        {
            List<ReaderFile> files = new List<ReaderFile>();
            // A single session with id "1" is reported, sized by the current tag count.
            files.Add(new ReaderFile("Session 1", "1", null, GetTagCount()));
            return files.ToArray();
        }

        public override bool ClearMemory()
        {
            string result;
            // This uses a 120000 ms timeout, far longer than the other commands. The reply must
            // start with "OK" after trimming for the call to succeed.
            if (!_connection.Command("clear_session all\r", 120000, out result))
            {
                connection_error();
                return false;
            }

            result = result.Trim();
            if (!result.StartsWith("OK")) return false;

            return true;
        }

        public string BluetoothAddress
        {
            get
            {
                string result;
                if (!_connection.Command("bt_addr\r", 500, out result))
                {
                    connection_error();
                    return string.Empty;
                }

                result = result.Trim();
                // The pattern is not anchored. Any trimmed reply that contains six colon-separated
                // hex pairs is returned whole, extra text included.
                Regex regEx = new Regex(@"[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}");
                Match currentMatch = regEx.Match(result);
                if (regEx.IsMatch(result)) return result;

                return string.Empty;
            }
        }

        public void BluetoothReset()
        {
            string result;
            // The reply to the reset command is neither checked nor returned.
            _connection.Command(">bt_reset\r", 100, out result);
        }

        /// <summary>
        /// Starts discovery and requires "Discovering" in the first reply, otherwise it returns
        /// null. It then holds the connection lock and keeps appending received text until "OK"
        /// appears. Finally it maps each address to its name, with surrounding double quotes
        /// removed.
        /// </summary>
        public Dictionary<string, string> BluetoothDiscover()
        {
            string result;

            Dictionary<string, string> list = new Dictionary<string, string>();

            send_task_message("Starting Bluetooth discovering...");

            _connection.Command("bt_discover\r", 1000, out result);

            if (!result.Trim().Contains("Discovering"))
            {
                send_task_message("Failed to Bluetooth discovering");
                return null;
            }

            result = string.Empty;

            send_task_message("Discovering...");
            // The lock is held for the whole collection loop, up to the 60 s limit.
            using (_connection.LockAccess())
            {
                Stopwatch to = new Stopwatch();
                to.Start();
                while (!result.Contains("OK"))
                {
                    if (_connection.ReceivedLength() > 0)
                        result += _connection.ReceivedString();
                    else
                    {
                        // The 60000 ms limit is checked only on polls where nothing was received.
                        // While data keeps arriving, the loop continues until "OK" is seen.
                        if (to.ElapsedMilliseconds > 60000)
                        {
                            send_task_message("No response from reader");
                            return null;
                        }
                        Thread.Sleep(500);
                    }
                }
            }

            foreach (string line in result.Split(new char[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries))
            {
                // A line such as 00:11:22:33:44:55,"Name" becomes key 00:11:22:33:44:55 with value
                // Name. Dictionary.Add throws ArgumentException if the same address appears on two
                // lines.
                Regex regEx = new Regex(@"([0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}),(.*)");
                Match currentMatch = regEx.Match(line);
                if (regEx.IsMatch(line))
                    list.Add(currentMatch.Groups[1].Value, currentMatch.Groups[2].Value.Trim(new char[] { '"' }));
            }

            return list;
        }
        #endregion

        #region SimDataCap
        /// <summary>
        /// A maximum of 0 user fields and a filename length of 0 are reported for uploads.
        /// </summary>
        public override int UploadUserfieldsMax { get { return 0; } }
        public override int UploadFilenameMaxLength { get { return 0; } }
        #endregion

        #region SOP
        /// <summary>
        /// Session comparison is not offered. CompareSession returns false and CurrentFileID
        /// returns null.
        /// </summary>
        public override bool CanCompareSessions
        {
            get { return false; }
        }

        protected override string write_session_header(string SessionName, string[] Fields)
        {
            return string.Empty;
        }

        public override bool CompareSession(object file_id, CompareAction alert)
        {
            return false;
        }

        public override object CurrentFileID()
        {
            return null;
        }
        #endregion

        #region SeverUpload
        protected override string dorlavia_upload_timestamp_format(DateTime dt)
        {
            // Timestamps are written as two-digit year, month, day, 24-hour hour, minute and
            // second with no separators, twelve characters in all.
            return dt.ToString("yyMMddHHmmss");
        }
        #endregion

        #region Config
        /// <summary>
        /// Fills vars first if it is empty, then works on a copy of each variable. The name is
        /// replaced by the "LPR_Config&lt;ID&gt;" translation when one exists. Only variables whose
        /// IDs are in basic_var_ids or bluetooth_var_ids are returned, in vars order.
        /// </summary>
        override public IList<IConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1) GetVariables();

            List<IConfigVariable> bvars = new List<IConfigVariable>();

            foreach (DorlaviaConfigVariable avar in vars)
            {
                string label;

                DorlaviaConfigVariable tvar = new DorlaviaConfigVariable(avar);
                label = TranslationsWrapper.GetLabel("LPR_Config" + tvar.ID);
                if (label != null) tvar.Name = label;
                else tvar.Name = avar.Name;

                if (avar.IsEnumerate)
                {
                    // Looping over a separate dictionary keeps the iteration unaffected by the
                    // Clear and AddOption calls on tvar.
                    Dictionary<int, string> tmp_opts = new Dictionary<int, string>(avar.Options);
                    tvar.Options.Clear();

                    foreach (KeyValuePair<int, string> opts in tmp_opts)
                    {
                        string olabel = TranslationsWrapper.GetLabel("LPR_Config" + tvar.ID + "_Option" + opts.Key);
                        if (olabel == null) olabel = opts.Value;

                        tvar.AddOption(opts.Key, olabel);

                        // If the current value contains an option's raw text, it is rewritten to
                        // "key (label)". Later options are then tested against that rewritten
                        // text.
                        if (tvar.Value.Contains(opts.Value))
                            tvar.Value = opts.Key + " (" + olabel + ")";
                    }
                }

                // Basic IDs are checked first, so an ID in both lists would land in the reader
                // settings group. IDs in neither list are left out.
                if (basic_var_ids.Contains(avar.ID))
                    bvars.Add(DorlaviaConfigVariable.CopyToGroup(tvar, Translations.LPR_Group_Reader_Settings));
                else if (bluetooth_var_ids.Contains(avar.ID)){
                    bvars.Add(DorlaviaConfigVariable.CopyToGroup(tvar, Translations.LPR_Group_Bluetooth_Settings));
                }
            }

            return bvars;
        }

        readonly List<int> basic_var_ids = new List<int> { 1, 4, 301, 92, 16, 332, 333, 306, 124, 342 };
        readonly List<int> bluetooth_var_ids = new List<int> { 303, 331, 309, 335, 330 };

        /// <summary>
        /// Four formats are listed, but ApplyFormat acts only on FactoryDefaults and returns false
        /// for the rest.
        /// </summary>
        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[]{
                PredefinedConfigs.FactoryDefaults, PredefinedConfigs._15digit,
                PredefinedConfigs._16digit, PredefinedConfigs._iso_notime, };
        }

        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            if (id == PredefinedConfigs.FactoryDefaults)
            {
                string result;
                // The reply to load_defaults is not checked, so true is returned whenever the
                // factory-defaults format is chosen.
                _connection.Command("load_defaults\r", 1000, out result);
                return true;
            }
            return false;
        }
        #endregion

        #region Reprogram
        public override IReaderReprogram[] Updateables()
        {
            // Any connection other than ValbelioLprUSB gets an empty array.
            if (_connection is ValbelioLprUSB) return new IReaderReprogram[] { new ValbelioLprSWUpdate(this) };
            
            return new IReaderReprogram[] { };
        }

        public void EnterBootloader()
        {
            // The command is sent without waiting for a reply.
            _connection.Send("boot\r");
        }
        #endregion
    }

    /// <summary>
    /// Updates firmware through the HID bootloader dialog Form1, which locates the device by the
    /// VID and PID below. ReadyToReprogram checks whether such a device is present.
    /// </summary>
    public class ValbelioLprSWUpdate : IReaderReprogram
    {
        const int VID = 0x25E5;
        const int PID = 0x0001;

        ValbelioLpr reader;

        #region Base
        public override string Name { get { return "Firmware"; } }
        public override string FolderName { get { return "Lpr"; } }
        #endregion

        public ValbelioLprSWUpdate(ValbelioLpr unit)
        {
            reader = unit;
        }

        public override string GetCurrentVersion()
        {
            return reader.SoftwareVersion;
        }

        public override System.Collections.Generic.IComparer<string> VersionComparer()
        {
            return new VersionStringCompare();
        }

        public override bool StartReprogram(string filename)
        {
            // The reader's connection is closed before the dialog opens, and only when a reader
            // was supplied.
            if(reader != null)
                    reader.Disconnect(false);

            Form1 sw_update = new Form1(VID, PID, true) { filename = filename };
            using (sw_update)
                return sw_update.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// This runs the same dialog as StartReprogram but needs no reader instance and disconnects
        /// nothing.
        /// </summary>
        public static bool ForceReprogram(string filename)
        {
            Form1 sw_update = new Form1(VID, PID, true) { filename = filename };
            using (sw_update)
                return sw_update.ShowDialog() == DialogResult.OK;
        }

        public static bool ReadyToReprogram()
        {
            USBClass.DeviceProperties deviceProperties = new USBClass.DeviceProperties();

            // Only devices of the "HIDClass" class with these IDs are matched.
            return USBClass.GetUSBDevice(VID, PID, ref deviceProperties, false, "HIDClass");
        }
    }
}
