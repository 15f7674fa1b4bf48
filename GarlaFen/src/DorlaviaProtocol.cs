/*
 * Base protocol for Dorlavia readers that talk over a text command connection. It caches the
 * key/value reply of "ri" and downloads sessions with "read_session". That reply is a "START
 * BINARY" marker followed by length-prefixed records, which a byte state machine decodes. Uploads
 * send a subclass-built session header, then one checksummed "write_tag" command per tag using the
 * header reply as the session id. Configuration variables are parsed from the "vt" table into vars
 * and group_names, and "vr"/"vw" read and write them. Downloads are cached per ReaderFile in
 * file_cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;

namespace GarlaFen
{
    //===========================================================================
    public abstract class DorlaviaProtocol : ReaderProtocol, IReaderConfig, IFileUpload
    //===========================================================================
    {
        public enum IDCodeFormat
        {
            ISOWithtimeStamp = 0,
            ISOWithOutTimeStamp = 1
        }

        /// <summary>
        /// Time of the last successful "ri" parse. DateTime.MinValue marks the cache as invalid.
        /// </summary>
        private DateTime last_ri_read = DateTime.MinValue;
        protected Dictionary<string, string> group_names = null;

        public abstract bool CompareSession(object file_id, CompareAction alert);

        //--------------------------------------------------------------------------
        protected bool refresh_ri_values(int expiry_seconds = -1, int quiet_time = 250)
        //--------------------------------------------------------------------------
        {
            // With the default expiry of -1 the test never passes, so every call re-reads. With
            // 60, a read made 20 s ago is reused, and after MinValue the elapsed time is huge, so
            // it re-reads.
            if (expiry_seconds > DateTime.Now.Subtract(last_ri_read).TotalSeconds)
                return true;
            // Both the stamp and the map are cleared before sending, so a failed command leaves an
            // empty map and forces the next call to retry.
            last_ri_read = DateTime.MinValue;
            this.ri_values.Clear();
            string rx;
            if (!this._connection.Command("ri\r", 500, out rx, quiet_time))
                return false;
            foreach (string kvp in rx.Split('\r'))
            {
                // Only lines with exactly one colon are kept. "Serial: 123" is stored, but "Time:
                // 12:30" splits into three parts and is dropped. A repeated key makes Add throw
                // ArgumentException.
                string[] x = kvp.Split(':');
                if (x.Length == 2)
                    this.ri_values.Add(x[0].Trim(), x[1].Trim());
            }
            last_ri_read = DateTime.Now;
            return true;
        }

        //--------------------------------------------------------------------------
        protected string cached_ri_value(string key)
        //--------------------------------------------------------------------------
        {
            // Results may be up to 60 s old. A failed refresh and an absent key both give an empty
            // string.
            if (!refresh_ri_values(60, 250))
                return string.Empty;
            if (this.ri_values.ContainsKey(key))
                return this.ri_values[key];
            return string.Empty;
        }

        /// <summary>
        /// Filled only by refresh_ri_values and read through cached_ri_value.
        /// </summary>
        protected Dictionary<string, string> ri_values = new Dictionary<string, string>();
        /// <summary>
        /// Holds each file's tags after a complete download, keyed by ReaderFile equality, so
        /// repeat calls skip the reader.
        /// </summary>
        protected Dictionary<ReaderFile, List<TagRead>> file_cache = new Dictionary<ReaderFile, List<TagRead>>();

        //--------------------------------------------------------------------------
        public override TagRead[] GetFile(ReaderFile file)
        //--------------------------------------------------------------------------
        {
            // A cache hit returns a new array over the cached list.
            if (file_cache.ContainsKey(file))
                return (file_cache[file].ToArray());

            List<TagRead> tags = new List<TagRead>();
            // file.ID is cast to string, so an ID of any other type throws InvalidCastException.
            string cmd = "read_session " + (string)file.ID + "\r";
            // A file with no known count uses int.MaxValue as the progress total.
            if (!WriteReadSession(cmd, file.Count ?? int.MaxValue, ref tags))
            {
                // A failed download is not cached, so the next call asks the reader again.
                connection_error();
                throw new Exception();
            }
            file_cache[file] = tags;
            return tags.ToArray();
        }

        //--------------------------------------------------------------------------
        protected bool WriteReadSession(string msg, int expected_tags, ref List<TagRead> tags)
        //--------------------------------------------------------------------------
        {
            // Reads the reply to msg in three phases while holding the connection lock. Phase one
            // waits up to 3 s for "START BINARY" and throws without it. Phase two waits up to 500
            // ms for the newline after it. Phase three decodes records into tags. Each tag is
            // appended to tags, and progress is reported against expected_tags.
            eReadBinaryState state = eReadBinaryState.eRecord_Length;
            Stopwatch sw = new Stopwatch();
            bool eod = false;
            // data item types
            eDataType data_type = eDataType.eDataType_Undefined;
            int b;
            int r_len = 0;
            int index = 0;
            int data_len = 0;
            int data_pos = 0;
            int tag_index = 0;
            byte[] n_id = null;
            eTagType t_type = eTagType.eTagType_Unknown;
            byte[] d_time = null;
            DateTime? tstamp = null;
            string[] d_entry = null;
            // The echo of this text comes back before "START BINARY", which is why phase one
            // strips msg from the start of the buffer.
            _connection.Send(msg + '\n');

            using (ConnectionLock l = _connection.LockAccess())
            {
                state = eReadBinaryState.eRecord_Length;
                // Phase one reads one character at a time. TrimStart with an empty array strips
                // leading whitespace.
                string ssb = "";
                sw.Reset();
                sw.Start();
                while (sw.ElapsedMilliseconds < 3000)
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        ssb += _connection.ReceivedString(1);
                        ssb = ssb.TrimStart(new char[0]);
                    }
                    // While the buffer is still a prefix of the echoed command, more characters
                    // are awaited rather than dropped.
                    if (ssb.StartsWith(msg))
                        ssb = ssb.Substring(msg.Length);
                    else if (!msg.StartsWith(ssb))
                    {
                        // A buffer that can no longer become "START BINARY" loses its first
                        // character. While it is still a prefix, the loop sleeps 50 ms when no
                        // data is pending.
                        if (ssb.StartsWith("START BINARY"))
                        {
                            sw.Stop();
                            break;
                        }
                        else if (!"START BINARY".StartsWith(ssb))
                            ssb = ssb.Substring(1);
                        else if (_connection.ReceivedLength() < 1)
                            System.Threading.Thread.Sleep(50);
                    }
                }

                // A stopwatch that is still running means the 3 s limit ended the loop without
                // finding the marker.
                if (sw.IsRunning)
                    throw new Exception("START BINARY not present : " + ssb);

                // flush trailer NL
                sw.Reset();
                sw.Start();
                // Every byte up to and including the next 0x0A is discarded.
                while (sw.ElapsedMilliseconds < 500)
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        if (_connection.ReadByte() != 0x0a)
                            continue;
                        sw.Stop();
                        break;
                    }
                    else
                        System.Threading.Thread.Sleep(10);
                }

                if (sw.IsRunning)
                    throw new Exception();

                sw.Reset();
                sw.Start();
                // Phase three ends at a zero record length byte, and fails when no byte arrives
                // for 3 seconds.
                while (!eod)
                {
                    if (_connection.ReceivedLength() < 1)
                    {
                        if (sw.ElapsedMilliseconds > 3000)
                            return false;
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }

                    // The timer restarts on every byte, so the 3 s limit measures silence, not
                    // total transfer time.
                    b = _connection.ReadByte();
                    sw.Restart();
                    switch (state)
                    {
                        // A record is a length byte counting the bytes after it, then items of one
                        // type byte plus data. A zero length byte ends the stream.
                        case eReadBinaryState.eRecord_Length:
                            if (b == 0)
                            {
                                eod = true;
                                break;
                            }
                            else
                                r_len = b;
                            state = eReadBinaryState.eData_Type;
                            // Fresh buffers for each record give every TagRead its own arrays.
                            // Fields missing from a record stay zeroed or empty, and the timestamp
                            // stays null.
                            n_id = new byte[8];
                            d_time = new byte[6];
                            d_entry = new string[4] { "", "", "", "" };
                            tstamp = null;
                            break;
                        case eReadBinaryState.eData_Type:
                            data_type = (eDataType)b;
                            // A type byte above 11 is outside data_type_length and throws
                            // IndexOutOfRangeException.
                            data_len = data_type_length[(int)data_type];
                            // This removes the type byte from the remaining record length. The
                            // data bytes are subtracted once the item completes.
                            r_len--;
                            data_pos = 0;
                            state = eReadBinaryState.eData;
                            break;
                        case eReadBinaryState.eData:
                            switch (data_type)
                            {
                                case eDataType.eDataType_Index:
                                    index = (index << 8) + b; // never used
                                    break;
                                case eDataType.eDataType_EID:
                                    // EID bytes are stored in reverse, so the first byte received
                                    // lands in n_id[7]. GetAnimalId and GetCountryCode then read
                                    // tag[0] as the least significant byte.
                                    n_id[7 - data_pos] = (byte)b;
                                    break;
                                case eDataType.eDataType_TagType:
                                    t_type = (eTagType)b;
                                    break;
                                case eDataType.eDataType_TimeStampDorlavia:
                                    d_time[data_pos] = (byte)b;
                                    break;
                                case eDataType.eDataType_TimeStampValbelio:
                                    // Each byte of this timestamp is binary-coded decimal, so 0x23
                                    // becomes 23.
                                    d_time[data_pos] = BCD2Bin(b);
                                    break;
                                case eDataType.eDataType_DataEntry1:
                                case eDataType.eDataType_DataEntry2:
                                case eDataType.eDataType_DataEntry3:
                                case eDataType.eDataType_DataEntry4:
                                    // Data entry types 5 to 8 fill d_entry[0] to d_entry[3]. The
                                    // terminating zero is not appended.
                                    if (b != 0)
                                        d_entry[(int)(data_type) - (int)eDataType.eDataType_DataEntry1] += ((char)b).ToString();
                                    break;
                            }
                            data_pos++;
                            // A negative length means the item is zero-terminated and ends at a 0
                            // byte. Other items end when data_len bytes have arrived.
                            if (((data_len < 0) && (b == 0)) || (data_pos == data_len))
                            {
                                // convert the received time stamp bytes to a date
                                try
                                {
                                    switch (data_type)
                                    {
                                        case eDataType.eDataType_TimeStampDorlavia:
                                            // The first four bytes are big-endian seconds since
                                            // the Unix epoch in UTC. For example, 00 00 0E 10 is
                                            // 3600, which gives 01:00 UTC on 1 January 1970.
                                            int tsa = (d_time[0] << 24) + (d_time[1] << 16) + (d_time[2] << 8) + d_time[3];
                                            tstamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(tsa);
                                            break;
                                        case eDataType.eDataType_TimeStampValbelio:
                                            // Bytes are year-2000, month, day, hour, minute,
                                            // second. An impossible date such as month 0 throws,
                                            // the catch only logs it, and tstamp keeps its
                                            // previous value.
                                            tstamp = new DateTime(2000 + (int)d_time[0], d_time[1], d_time[2], d_time[3], d_time[4], d_time[5]);
                                            break;
                                    }
                                }
                                catch
                                {
                                    Console.WriteLine("Exception Datetime");
                                }
                                // Worked example: length 11 holds EID and tag type. After the EID
                                // type byte and 8 data bytes, 11-1-8 leaves 2. The tag-type byte
                                // and its 1 data byte bring it to 0, which completes the record.
                                r_len -= data_pos;
                                if (r_len == 0)
                                {
                                    state = eReadBinaryState.eRecord_Length;
                                    // A tag is emitted only when the record length reaches exactly
                                    // zero.
                                    TagRead tag = new TagRead(new RFIDTag(n_id, t_type), tstamp, d_entry);
                                    tags.Add(tag);
                                    tag_index++;
                                    send_progress(tag_index, expected_tags);
                                }
                                else
                                    state = eReadBinaryState.eData_Type;
                            }
                            break;
                    }
                }
            }
            // True is returned only after a zero length byte. Silence during records returns
            // false, while failures in phases one and two throw instead.
            return true;
        }

        /// <summary>
        /// Indexed by eDataType value: e.g. EID (2) takes 8 bytes, Dorlavia time (3) 4, data entries
        /// (5 to 8) are zero-terminated, Valbelio time (11) 6.
        /// </summary>
        readonly private int[] data_type_length = new int[12] { 0, 2, 8, 4, 0, -1, -1, -1, -1, 1, 1, 6 };

        public enum eReadBinaryState
        {
            eRecord_Length,
            eData_Type,
            eData
        }

        private enum eDataType
        {
            eDataType_Undefined = 0,
            eDataType_Index = 1,
            eDataType_EID = 2,
            eDataType_TimeStampDorlavia = 3,
            eDataType_GPS = 4,
            eDataType_DataEntry1 = 5,
            eDataType_DataEntry2 = 6,
            eDataType_DataEntry3 = 7,
            eDataType_DataEntry4 = 8,
            eDataType_TagType = 9,
            eDataType_Rssi = 10,
            eDataType_TimeStampValbelio = 11
        }

        //--------------------------------------------------------------------------
        protected byte BCD2Bin(int bcd)
        //--------------------------------------------------------------------------
        {
            // Packed BCD to binary, for example 0x59 gives 5*10+9 = 59. Nibbles above 9 are not
            // checked, so 0x1A gives 20.
            int ms = (bcd & 0xf0) >> 4;
            int ls = (bcd & 0x0f);
            return (byte)((ms * 10) + ls);
        }

        abstract protected string dorlavia_upload_timestamp_format(DateTime dt);

        //--------------------------------------------------------------------------
        protected int GetCountryCode(byte[] tag)
        //--------------------------------------------------------------------------
        {
            // Country code is 10 bits: all of tag[5] above the top two bits of tag[4]. For
            // example, tag[5]=0xE6 and tag[4]=0x40 give 0xE640 >> 6 = 921.
            return ((tag[5] << 8) + (tag[4] & 0xC0)) >> 6;
        }

        //--------------------------------------------------------------------------
        protected ulong GetAnimalId(byte[] tag)
        //--------------------------------------------------------------------------
        {
            // Animal id is tag[0] to tag[4] little-endian with the top two bits of tag[4] masked
            // off, which leaves 38 bits.
            ulong id = 0;
            byte ci = tag[4];
            // tag[4] is masked in place and restored after the loop, so the caller's array is
            // unchanged on return.
            tag[4] = (byte)(tag[4] & 0x3F);
            for (int i = 0; i < 5; i++)
                id += (ulong)tag[i] << (i * 8);
            tag[4] = ci;
            return id;
        }

        //-------------------------------------------------------
        public int UploadUserfieldsMaxLength { get { return 16; } }
        //-------------------------------------------------------

        abstract public int UploadUserfieldsMax { get; }
        //-------------------------------------------------------

        abstract public int UploadFilenameMaxLength { get; }
        //-------------------------------------------------------

        //===============================================================
        public object UploadFile(string file_name, string[] field_names, TagRead[] tags)
        //===============================================================
        {
            // Get the session header reply
            string sHeaderReply;
            int tags_written = 0;
            // The header is written first. Its reply string becomes the session id in every
            // write_tag command.
            sHeaderReply = write_session_header(file_name, field_names);

            int total_tags_to_write = tags.Length;
            DateTime dt;

            string Number = "";
            int Count = 0;
            int n = 0;
            //send each tag in turn
            for (n = 0; n < (tags).Length; n++)
            {

                Number = (tags[n]).Tag.ToString();

                String[] Fields = (tags[n]).Fields;

                // A tag without a timestamp is uploaded with the current local time.
                if (tags[n].Timestamp != null)
                    dt = tags[n].Timestamp ?? DateTime.Now;
                else
                    dt = DateTime.Now;
                //  !WriteSessionTags returns true when whatever was sent was received ok.
                if (WriteSessionTags(sHeaderReply, Number, dt, Fields))
                {
                    tags_written++;
                    Console.WriteLine("Upload file progress " + tags_written.ToString() + " total " + total_tags_to_write.ToString());
                    send_progress(tags_written, total_tags_to_write);
                }
                else
                {
                    Count++;
                    break;
                }
            }
            // The caller gets the session header reply, not the number of tags written.
            return sHeaderReply;
        }

        //---------------------------------------------------------------------
        private string CheckSum(string Command)
        //---------------------------------------------------------------------
        {
            int NumberSum;
            // Every "write_tag " occurrence is removed before summing. The sum is of UTF-16 code
            // units, formatted as at least four upper-case hex digits, so "AB" gives 65+66 = 131,
            // written "0083".
            string ConvertString = Command.Replace("write_tag ", "");
            NumberSum = 0;
            //add the number together
            for (int n = 0; n < (ConvertString.Length); n++)
            {
                NumberSum = NumberSum + ConvertString.Substring(n, 1).ToCharArray()[0];
            }
            return string.Format("{0:X4}", NumberSum); ;
        }

        //-----------------------------------------------------------------------
        private string ConvertDec_Hex(string Number)
        //-----------------------------------------------------------------------
        {
            // Number must carry a three-digit country code at index 0 and twelve id digits at
            // index 4. Shorter strings throw ArgumentOutOfRangeException. For example, "999
            // 000000000123" gives 8000F9C00000007B.
            ulong i2;
            string sHex;
            // limit the string to a certain length
            i2 = GetHexValue("1", "0", "0", "0", "0", Number.Substring(0, 3), Number.Substring(4, 12));
            //convert to hex
            sHex = string.Format("{0:X}", i2);
            return sHex;
        }

        //-----------------------------------------------------------------------
        private ulong GetHexValue(string animalBit, string retag, string usercode, string reserved, string datablock, string countrycode, string animalid)
        //-----------------------------------------------------------------------
        {
            // Packs the fields into 64 bits: animal bit at 63, retag at 60, user code at 55,
            // reserved at 49, data block at 48, country at 38, and id in the low bits. A field
            // that fails to parse leaves 0, since TryParse outputs 0 on failure.
            ulong imsb;
            long ilsb;
            ulong.TryParse(animalBit, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = (long)0 << 63;
            // Shifting 1 into bit 63 makes the long negative, but the final cast to ulong keeps
            // the same bits.
            ilsb = ilsb + ((long)imsb << 63);

            ulong.TryParse(retag, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + ((long)imsb << 60);

            ulong.TryParse(usercode, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + ((long)imsb << 55);

            ulong.TryParse(reserved, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + ((long)imsb << 49);

            ulong.TryParse(datablock, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + ((long)imsb << 48);

            ulong.TryParse(countrycode, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + ((long)imsb << 38);

            ulong.TryParse(animalid, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out imsb);
            ilsb = ilsb + (long)imsb;

            return (ulong)ilsb;
        }


        //-----------------------------------------------------------------------
        abstract protected string write_session_header(string SessionName, String[] Fields);
        //-----------------------------------------------------------------------


        //-----------------------------------------------------------------------
        private bool WriteSessionTags(string Id, string Number, DateTime dt, String[] Fields)
        //-----------------------------------------------------------------------
        {
            string Retstring = "";
            int i;
            string HexValue;
            string UserMessage;

            // The message takes the form write_tag <id>,<hex tag>,<timestamp>, then the fields and
            // a trailing comma, followed by the checksum.
            UserMessage = "write_tag " + Id;

            HexValue = ConvertDec_Hex(Number);

            //convert to hex and cahnge the string
            UserMessage = UserMessage + "," + HexValue + ",";

            UserMessage = UserMessage + dorlavia_upload_timestamp_format(dt);

            String sFields = "";
            if (Fields != null)
            {
                for (i = 0; i < Fields.Length; i++)
                {
                    // Over-long fields are cut to 16 characters and written back into the Fields
                    // array passed in.
                    if (Fields[i].Length > UploadUserfieldsMaxLength)
                        Fields[i] = Fields[i].Substring(0, UploadUserfieldsMaxLength);
                    sFields = sFields + ",";
                    sFields = sFields + "\"" + Fields[i] + "\"";
                }
            }
            else
            {
                // Without fields, four blank placeholders are sent instead.
                for (i = 0; i < 4; i++)
                {
                    sFields = sFields + ",";
                    sFields = sFields + " ";
                }
            }
            UserMessage = UserMessage + sFields + ",";

            //get the checksum
            UserMessage = UserMessage + CheckSum(UserMessage);

            // There are up to three attempts, 500 ms apart, each waiting for a reply starting with
            // "OK". A failed Command throws at once, and three attempts without "OK" also throw.
            for (int retry = 0; retry < 3; retry++)
            {
                if (!_connection.Command(UserMessage + "\r", 1000, out Retstring, 10))
                {
                    throw (new Exception("write_tag command failed"));
                }

                // Late reply bytes are appended every 50 ms for as long as more data is pending.
                do
                {
                    Retstring += _connection.ReceivedString();
                    Retstring = Retstring.Trim();
                    if (Retstring.StartsWith("OK"))
                        return true;
                    System.Threading.Thread.Sleep(50);
                }
                while (_connection.ReceivedLength() > 0);

                System.Threading.Thread.Sleep(500);
            }
            throw (new Exception("write_tag response error"));
        }

        //--------------------------------------------------------------------------
        public virtual IList<IConfigVariable> GetVariables()
        //--------------------------------------------------------------------------
        {
            // The previous list is emptied before the reader is asked, so callers holding it see
            // it empty even if "vt" then fails. GetAuth's result is not checked.
            if (vars != null)
                vars.Clear();
            GetAuth();
            string rx = "";
            if (!_connection.Command("vt\r", 1000, out rx, 1000))
            {
                connection_error();
                return null;
            }

            vars = new List<IConfigVariable>();
            group_names = new Dictionary<string, string>();  // Forget the previous names...

            rx = rx.Trim();
            // Lines are taken one at a time up to each carriage return. An "OK" or "ERR" line ends
            // the table.
            while (rx.Length > 0)
            {
                int index = rx.IndexOf('\r');
                if (index < 0)
                    index = rx.Length;
                string line = rx.Substring(0, index).Trim();
                rx = rx.Substring(index).Trim();

                if (line.StartsWith("OK") || line.StartsWith("ERR"))
                    break;

                try
                {
                    // A line that fails to parse is skipped by the empty catch below, as is an
                    // option row with no preceding variable.
                    DorlaviaConfigVariable v = new DorlaviaConfigVariable(line);
                    // Header rows name groups and are not added to vars. A header whose location
                    // has no dot is kept only when it is "2", keyed by that location.
                    if (v.Type == ConfigVariableType.Header)
                    {
                        if (v.Location.IndexOf('.') > 0) // Keep the ones that have no '.' - GPS
                            AddGroupName(v.Group, v.Name);
                        else if (v.Location.Equals("2")) // And also Signal Records, which are a special case...
                            AddGroupName(v.Location, v.Name);
                    }
                    else if (v.Type == ConfigVariableType.EnumData)
                    {
                        // get index from last variable added
                        // The value is simply the index
                        int i = vars.Count;
                        int sep = v.Location.LastIndexOf('.');
                        string s_index = v.Location.Substring(sep + 1);
                        (vars[i - 1] as DorlaviaConfigVariable).AddOption(Int32.Parse(s_index), v.Name);
                    }
                    else
                        vars.Add(v);
                }
                catch
                {
                }

            }

            return vars;
        }

        //-----------------------------------------------------------------------------
        public bool GetVariable(IConfigVariable var)
        //-----------------------------------------------------------------------------
        {
            // A reply of "OK 25" gives the value "25". A failed Command returns false, but a reply
            // of exactly "OK" makes Remove throw, which is reported as a response error.
            string s = "vr " + var.ID.ToString() + "\r";
            try
            {
                string rx = "";
                if (_connection.Command(s, 2000, out rx, 250))
                {
                    if (rx.StartsWith("OK"))
                    {
                        var.Value = rx.Trim().Remove(0, 3).Trim(new char[] { ')' });
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                connection_error();
                throw new Exception("GetVariable() response error " + ex.Message);
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        public bool GetVariable(int varId, out string value)
        //-----------------------------------------------------------------------------
        {
            // Same exchange for a raw id. The value is set to empty whenever false is returned.
            string s = "vr " + varId.ToString() + "\r";
            try
            {
                string rx = "";
                if (_connection.Command(s, 2000, out rx, 250))
                {
                    rx = rx.Trim();
                    if (rx.Trim().StartsWith("OK"))
                    {
                        value = rx.Remove(0, 3).Trim(new char[] { ')' });
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                connection_error();
                throw new Exception("GetVariable() response error " + ex.Message);
            }
            value = string.Empty;
            return false;
        }

        //-----------------------------------------------------------------------------
        public bool SetVariable(IConfigVariable var)
        //-----------------------------------------------------------------------------
        {
            string result;
            string s = "vw " + var.ID.ToString() + " " + var.Value + "\r";

            // The cached copy in vars is updated before sending, so it holds the new value even if
            // the reader rejects it. With duplicate ids the last match is updated.
            if (vars != null && vars.Count > 0)
            {
                // find the correct variable and store the new value
                int idx = -1;
                foreach (IConfigVariable xvar in vars)
                {
                    if (xvar.ID == var.ID)
                    {
                        idx = vars.IndexOf(xvar);
                    }
                }
                if (idx != -1)
                {
                    vars[idx].Value = var.Value;
                }
            }

            try
            {
                // Success requires a reply starting with "OK". A failed Command returns false,
                // while an exception becomes a response error.
                if (_connection.Command(s, 2000, out result, 500))
                {
                    result = result.Trim();
                    return result.StartsWith("OK");
                }
            }
            catch (Exception ex)
            {
                connection_error();
                throw new Exception("SetVariable() response error " + ex.Message);
            }
            return false;
        }

        //---------------------------------------------------------------------------
        public string GroupName(string group_id)
        //---------------------------------------------------------------------------
        {
            // Returns null for unknown groups, and for every group until GetVariables has run.
            if (group_names != null && group_names.ContainsKey(group_id))
                return group_names[group_id];
            return null;
        }

        //------------------------------------------------------------------------------
        private void AddGroupName(string group_id, string name)
        //------------------------------------------------------------------------------
        {
            // The first name recorded for a group is kept.
            if (group_names != null && !group_names.ContainsKey(group_id))
                group_names.Add(group_id, name);
        }

        /// <summary>
        /// Rebuilt by GetVariables and updated by SetVariable.
        /// </summary>
        protected List<IConfigVariable> vars = new List<IConfigVariable>();



        abstract public bool CanCompareSessions { get; }

        abstract public bool GetAuth();

        abstract public IList<IConfigVariable> GetBasicVariables();

        abstract public ConfigIdCodeFormat[] GetAvailableFormats();

        abstract public bool ApplyFormat(ConfigIdCodeFormat id);
        //-----------------------------------------------------
        protected void format_filesystem(string cmd)
        //-----------------------------------------------------
        {
            // Nothing is sent unless the user confirms with Yes. cmd is the format command
            // supplied by the caller.
            if (MessageBox.Show("Formatting the file system will delete ALL sessions, and make them not recoverable.\r\n\r\nAre you sure you want to continue?", "Format File System", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                return;

            // feedback
            send_task_message("Starting format...");

            // start the file system check async
            string rx;
            _connection.Command(cmd, 1000, out rx, 250);
            // Only the reply text is checked; the command's return value is ignored.
            if (!rx.Trim().Contains("Formatting"))
            {
                send_task_message("Failed to start formatting.");
                return;
            }

            send_task_message("Formatting...");

            // wait for formatted or timeout
            using (_connection.LockAccess())
            {
                Stopwatch timeout = new Stopwatch();
                timeout.Start();
                // The wait ends when "Formatted" appears. The 60 s limit counts from the start and
                // is checked only while no data is pending.
                while (!rx.Contains("Formatted"))
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        rx += _connection.ReceivedString();
                    }
                    else
                    {
                        if (timeout.ElapsedMilliseconds > 60000)
                        {
                            send_task_message("No response from reader");
                            return;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            // feedback
            send_task_message("Format complete");
        }

        //-----------------------------------------------------------------------
        protected string get_reader_info()
        {
            // Unlike refresh_ri_values, this uses a 3000 ms quiet time, returns the raw reply or
            // null, and does not touch ri_values.
            string rv;
            send_task_message("Getting Reader Information...");

            // get additional reader info
            if (_connection.Command("ri\r", 500, out rv, 3000))
            {
                return rv;
            }

            return null;
        }
    }
}
