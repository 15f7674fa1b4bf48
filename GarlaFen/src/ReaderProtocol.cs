/*
 * Holds the shared state behind the reader protocol base class: the connection, the ping and
 * listen threads, the live-recording lock and stop flag, and the last-activity time. It also holds
 * the events protocols raise for progress, live tags, task messages and connection close. It
 * defines the value types protocols return. ReaderFile describes a stored file, RFIDTag packs a
 * tag into one 64-bit value with a type and an optional timestamp, and TagRead pairs a tag with
 * its read time and field values. RFIDTag prints that value in several text formats, and
 * FromString works out a tag from reader output by its length and prefix.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarlaFen
{
    /// <summary>
    /// Abstract class that all reader protocols implement.
    /// </summary>
    public abstract partial class ReaderProtocol
    {
        /// <summary>
        /// Set by Connect, cleared by Disconnect, and protected so subclasses send their reader
        /// commands through it.
        /// </summary>
        protected IReaderConnection _connection = null;

        /// <summary>
        /// Also used as the lock object for last_activity by activity() and the ping routine.
        /// </summary>
        protected Thread ping_thread = null;
        private Thread listen_thread = null;
        private object thread_lock = new object();
        private bool abort_thread = false;
        /// <summary>
        /// Written by start_ping_thread, activity(), the ping routine and the live loop; the ping
        /// routine re-tests the link once it is more than 10 seconds old.
        /// </summary>
        private DateTime last_activity = new DateTime();

        #region Construction and Destruction

        public ReaderProtocol()
        {
        }

        /// <summary>
        /// Disconnect clears the connection, so the ping thread exits on its next check, at most
        /// about a second later; Join waits for that with no time limit.
        /// </summary>
        ~ReaderProtocol()
        {
            Disconnect(false);
            if (ping_thread != null && ping_thread.IsAlive)
            {
                ping_thread.Join();
            }
        }


        #endregion

        #region Errors and Progress

        /// <summary>
        /// Sends an event to all listeners with the specified progress and total.
        /// </summary>
        /// <param name="progress">Worker units completed.</param>
        /// <param name="total">Total worker units to complete.</param>
        protected void send_progress(int progress, int total)
        {
            // With no subscriber nothing is called.
            if (Progress != null)
            {
                Progress(progress, total);
            }
        }
        public event ProgressDel Progress;
        #endregion

        public event EventHandler<ReaderConnectionChangeEventArgs> ConnectionClose;
        /// <summary>
        /// Gives an empty string, not null, while disconnected.
        /// </summary>
        public virtual string PortName
        {
            get
            {
                if (_connection != null)
                {
                    return _connection.Name;
                }
                return "";
            }
        }
        public IReaderConnection Connection
        {
            get { return _connection; }
        }

        #region Live Reader

        public delegate void TagReadDel(string tag_str);
        public event TagReadDel LiveTag;

        #endregion

        #region Firmware

        protected void send_task_message(string msg)
        {
            // Raised only when someone has subscribed; the base never calls this, only subclasses
            // do.
            if (TaskMessage != null)
            {
                TaskMessage(msg);
            }
        }

        public event Action<string> TaskMessage;

        #endregion
    }


    /// <summary>
    /// A structure for information about files on a reader.
    /// Not all protocols give the same information.
    /// </summary>
    public struct ReaderFile
    {
        /// <summary>
        /// All values come from the constructor and only getters are exposed; a default ReaderFile
        /// has a null name and id.
        /// </summary>
        private string _name;
        private object _id;

        /// <summary>
        /// Optional details stay null when the protocol does not report them.
        /// </summary>
        private DateTime? _created;
        private int? _count;
        private string[] _fields;

        /// <summary>
        /// Create a ReaderFile without knowing all information (use null when info is not available).
        /// </summary>
        /// <param name="name">Name (and extension) of the file.</param>
        /// <param name="id">Protocol identification of the file (object can be ushort or string type).</param>
        /// <param name="created">UTC DateTime.</param>
        /// <param name="count">Number of animal records in the file.</param>
        /// <param name="fields">Animal field names of the file.</param>
        public ReaderFile(string name, object id, DateTime? created = null, int? count = null, string[] fields = null)
        {
            _name = name;
            _id = id;

            _created = created;
            _count = count;
            _fields = fields;
        }

        public string Name { get { return _name; } }
        public object ID { get { return _id; } }

        public DateTime? CreatedDate { get { return _created; } }
        public int? Count { get { return _count; } }
        public string[] Fields { get { return _fields; } }
    }


    /// <summary>
    /// Keeps the whole tag in one 64-bit value. Bit 63 is the animal bit, bits 38 to 47 hold the
    /// 10-bit country code and bits 0 to 37 hold the 38-bit ID, as the CCode, ID and AnimalBit
    /// getters read them.
    /// </summary>
    public struct RFIDTag
    {
        private ulong rfid;
        private eTagType type;
        private DateTime? timestamp;

        /// <summary>
        /// Creates a tag from 8 little-endian bytes.
        /// </summary>
        public RFIDTag(byte[] tagBytes, eTagType tagType = eTagType.eTagType_Unknown, DateTime? ts = null)
        {
            rfid = 0;
            // Byte i goes to bits 8i to 8i+7, so {0x01, 0x02, 0, 0, 0, 0, 0, 0} gives 0x0201; the
            // array needs at least 8 bytes.
            for (int i = 0; i < 8; i++)
            {
                rfid += (ulong)tagBytes[i] << (8 * i);
            }
            // FDXA and TRV tags keep only the low 40 bits, so 0x1122334455667788 becomes
            // 0x4455667788.
            if (tagType == eTagType.eTagType_FDXA || tagType == eTagType.eTagType_TRV)
            {
                rfid &= 0xFFFFFFFFFFU;
            }
            type = tagType;
            timestamp = ts;
        }

        /// <summary>
        /// Creates a tag from its raw value.
        /// </summary>
        public RFIDTag(ulong tagValue, eTagType tagType = eTagType.eTagType_Unknown, DateTime? ts = null)
        {
            rfid = tagValue;
            if (tagType == eTagType.eTagType_FDXA || tagType == eTagType.eTagType_TRV)
            {
                rfid &= 0xFFFFFFFFFFU;
            }
            type = tagType;
            timestamp = ts;
        }

        /// <summary>
        /// Creates a tag from country code and ID, with the animal bit set.
        /// </summary>
        public RFIDTag(ushort CCode, ulong ID, eTagType tagType = eTagType.eTagType_Unknown, DateTime? ts = null)
        {
            // CCode must be below 1024 and ID must fit in 38 bits, since neither is masked. For
            // example, CCode 999 with ID 123 prints as "999 000000000123".
            rfid = 0x8000000000000000U | ((ulong)CCode << 38) | ID;
            type = tagType;
            timestamp = ts;
        }

        public ushort CCode { get { return (ushort) ((rfid >> 38) & 0x3FF); } }
        public ulong ID { get { return (rfid & 0x0000003FFFFFFFFFU); } }
        public bool AnimalBit { get { return (rfid & 0x8000000000000000U) != 0; } }
        public eTagType Type { get { return type; } }
        public DateTime? Timestamp { get { return timestamp; } }

        public bool HasTimestamp { get { return timestamp != null; } }

        /// <summary>
        /// All bits are set, so the getters give animal bit on, CCode 1023 and ID 0x3FFFFFFFFF; any
        /// tag with those three values equals Empty and prints as an empty string.
        /// </summary>
        public static readonly RFIDTag Empty = new RFIDTag(0xFFFFFFFFFFFFFFFF);

        public static implicit operator Int64(RFIDTag tag)
        {
            // Copies the bits as they are, so a tag with the animal bit set gives a negative
            // number.
            return (Int64)tag.rfid;
        }
        public static implicit operator RFIDTag(Int64 tag)
        {
            // Only the bits are set: type keeps its default enum value and the timestamp stays
            // null.
            return new RFIDTag() { rfid = (UInt64)tag };
        }

        public static bool operator ==(RFIDTag a, RFIDTag b)
        {
            // Type, timestamp and bits 48 to 62 are ignored, so tags that differ only in those
            // compare equal.
            return a.AnimalBit == b.AnimalBit && a.ID == b.ID && a.CCode == b.CCode;
        }

        public static bool operator !=(RFIDTag a, RFIDTag b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Allows this RFIDTag to be used in dictionaries.
        /// </summary>
        /// <param name="obj">Object to test equality with.</param>
        /// <returns>True if objects are same or have same AnimalBit, ID and CCode, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return (obj is RFIDTag && ((RFIDTag)obj) == this);
        }

        public override int GetHashCode()
        {
            // Built only from CCode and ID, so equal tags always get equal hashes; (int) keeps the
            // low 32 bits of ID, and the shifted code is ORed over them.
            return (CCode << 22) | (int)ID;
        }

        public override string ToString()
        {
            return ToString(RfidDisplayFormat._16Digit);
        }

        public string ToString(RfidDisplayFormat format)
        {
            // Empty is tested before the type, so it prints as an empty string whatever its type.
            if (this == RFIDTag.Empty)
            {
                return string.Empty;
            }
            switch (type)
            {
                case eTagType.eTagType_Unknown:
                case eTagType.eTagType_HDX:
                case eTagType.eTagType_FDXB:
                case eTagType.eTagType_HDXIND:
                case eTagType.eTagType_FDXBIND:
                    switch (format)
                    {
                        // For CCode 999 and ID 123, _15Digit gives "999000000000123" and every
                        // other unlisted format gives "999 000000000123".
                        case RfidDisplayFormat._15Digit: return string.Format("{0:d3}{1:d12}", CCode, ID);
                        default: return string.Format("{0:d3} {1:d12}", CCode, ID);
                        case RfidDisplayFormat._27Digit:
                            // With the animal bit set, this prints "A", then bits 49 to 62 as five
                            // digits, bit 48, the country code and the ID. Without it, this prints
                            // "R", then bits 52 to 63 as four digits and the low 52 bits as
                            // sixteen digits.
                            if ((rfid & 0x8000000000000000) > 0)
                            {
                                // Animal bit is set, IDX format.
                                return string.Format("A {0:d5} {1:d1} {2:d4} {3:d12}", (rfid >> 49) & 0x3FFF, (rfid >> 48) & 1, CCode, ID);
                            }
                            else
                            {
                                // Animal bit is not set, IDR format.
                                return string.Format("R {0:d4} {1:d16}", (rfid >> 52), rfid & 0xFFFFFFFFFFFFF);
                            }
                        // Sixteen hex digits with leading zeros, uppercase already from the X
                        // specifier.
                        case RfidDisplayFormat.Hex: return string.Format("{0:X16}", rfid).ToUpper();
                    }
                case eTagType.eTagType_FDXA:
                    // Ten hex digits cover the 40 bits the constructors keep for this type; the
                    // format argument is ignored.
                    return string.Format("{0:X10}", rfid).ToUpper();
                case eTagType.eTagType_AVID:
                    // A value of nine decimal digits at most is printed as three groups of three,
                    // so 123456789 gives "AVID*123*456*789". A larger value is printed from the
                    // little-endian bytes instead, with bytes 1 and 2, 3 and 4, and 6 and 7 each
                    // read as a 16-bit number.
                    if (rfid > 999999999)
                    {
                        // If greater than 9 digits it is binary format.
                        byte[] avidByte = new byte[8];
                        avidByte = BitConverter.GetBytes(rfid);
                        return string.Format("AVID*{0:D3}*{1:D3}*{2:D3}", (avidByte[1] << 8) + avidByte[2], (avidByte[3] << 8) + avidByte[4], (avidByte[6] << 8) + avidByte[7]);
                    }
                    // Else ASCII numeric format.
                    string avid = string.Format("{0:D9}", rfid);
                    // The arguments are already three-character strings, so D3 does not pad them.
                    return string.Format("AVID*{0:D3}*{1:D3}*{2:D3}", avid.Substring(0, 3), avid.Substring(3, 3), avid.Substring(6, 3));
                case eTagType.eTagType_TRV:
                    // Prints bits 32 to 39 as two hex digits, then bits 16 to 31 and 0 to 15 as
                    // four-digit groups.
                    return string.Format("TR {0:X2}-{1:X4}-{2:X4}", (byte)(rfid >> 32), (UInt16)((rfid >> 16) & 0xFFFF), (UInt16)(rfid & 0xFFFF)).ToUpper();
            }
            // Types not listed print as an empty string.
            return string.Empty;
        }

        public byte[] ToArray()
        {
            // BitConverter uses the machine's byte order; on little-endian machines this is the
            // reverse of the byte-array constructor.
            return BitConverter.GetBytes(rfid);
        }

        /// <summary>
        /// Convert a string to a RFIDTag object.
        /// Will make the best attempt to work out the correct format.
        /// Can be used to get the RFID from the output of some readers.
        /// </summary>
        /// <param name="txt">String to convert to RFIDTag object.</param>
        /// <param name="strict_length">Set to false to ignore length checks.</param>
        /// <returns>Converted tag or RFIDTag.Empty on error.</returns>
        public static RFIDTag FromString(string txt, bool strict_length = true)
        {
            DateTime? dt = null;
            bool has_dt = false;
            // TrimStart() removes task prompt, e.g. \x02I from AVID
            txt = txt.TrimStart('\x02', 'I');
            // All spaces are removed before any length check, so "999 000000000123" counts as 15
            // characters.
            txt = txt.Replace(" ", "");

            if ((txt.Length == 21 || txt.Length == 22 || txt.Length >= 26))
            {
                // Datalogger or Droid

                string ts_str = txt.Substring(txt.Length - 12);
                // For lengths 21, 22 or at least 26, the last 12 characters are tried as a time;
                // for example, a 15-digit tag followed by 12 time digits is 27 characters and is
                // cut back to the 15-digit tag.
                string datetime_format = "yyMMddHHmmss";
                try
                {
                    dt = DateTime.ParseExact(ts_str, datetime_format, System.Globalization.CultureInfo.InvariantCulture);
                    has_dt = true;
                }
                catch { }

                if (has_dt)
                {
                    txt = txt.Substring(0, txt.Length - 12);
                }
                else
                {
                    // When the tail is not a valid time, a 34-character string still loses its
                    // last 12 characters; other lengths are kept whole.
                    if (txt.Length == 34)
                    {
                        txt = txt.Substring(0, txt.Length - 12);
                    }
                    else
                    {
                        dt = null;
                    }
                }
            }
            if (txt.StartsWith("TR"))
            {
                // "TR 12-3456-789A" becomes "123456789A", ten hex digits, the same digit count
                // ToString prints.
                txt = txt.Replace("TR", "").Replace("-", "");
                if (txt.Length == 10)
                {
                    try
                    {
                        return new RFIDTag(Convert.ToUInt64(txt, 16), eTagType.eTagType_TRV, dt);
                    }
                    catch
                    {
                        return Empty;
                    }
                }
                else
                {
                    return Empty;
                }
            }
            else if (txt.StartsWith("AVID"))
            {
                // "AVID*123*456*789" becomes "123456789", giving the value 123456789.
                txt = txt.Replace("AVID", "").Replace("*", "");
                if (txt.Length == 9)
                {
                    try
                    {
                        return new RFIDTag(ulong.Parse(txt), eTagType.eTagType_AVID, dt);
                    }
                    catch
                    {
                        return Empty;
                    }
                }
                else
                {
                    return Empty;
                }
            }
            // This is to ensure the following headers or single characters are trimmed!
            txt = txt.TrimStart('\x02', 'I', 'L', 'A', 'X', '#', 'H', 'F');
            // Nine digit AVID as ASCII numeric
            if (txt.Length == 9) // AVID, UK
            {
                ulong tag;
                try
                {
                    // Nine decimal digits always fit in a uint; anything else in them returns
                    // Empty.
                    tag = uint.Parse(txt);
                }
                catch
                {
                    return Empty;
                }
                return new RFIDTag(tag, eTagType.eTagType_AVID, dt);
            }
            // Ten digit FDXA as ASCII hex
            else if (txt.Length == 10) // FDXA
            {
                ulong tag;
                try
                {
                    // Ten hex digits make 40 bits, matching the mask the FDXA constructor applies.
                    tag = Convert.ToUInt64(txt, 16);
                }
                catch
                {
                    return Empty;
                }
                return new RFIDTag(tag, eTagType.eTagType_FDXA, dt);
            }
            // 15/16 digit numeric
            else if (txt.Length < 15)
            {
                // Lengths 11 to 14 are rejected.
                return Empty;
            }
            else
            {
                // Only the last 15 characters are used: the first three become the country code
                // and the last twelve the ID, so "0999000000000123" gives CCode 999 and ID 123.
                txt = txt.Substring(txt.Length - 15);
                try
                {
                    // This constructor always sets the animal bit; only a FormatException is
                    // caught here, so the method then returns Empty.
                    return new RFIDTag(ushort.Parse(txt.Substring(0, 3)), ulong.Parse(txt.Substring(3)), eTagType.eTagType_Unknown, dt);
                }
                catch (System.FormatException)
                {
                }
            }
            return Empty;
        }
    }

    public struct TagRead
    {
        /// <summary>
        /// The read time here is kept apart from the tag's own timestamp; the constructor does not
        /// copy one into the other.
        /// </summary>
        private RFIDTag _tag;
        private DateTime? _timestamp;
        private string[] _fields;

        /// <summary>
        /// Creates a read structure from the specified values.
        /// </summary>
        /// <param name="Tag">RFID Tag.</param>
        /// <param name="Timestamp">Timestamp read or null if not read.</param>
        /// <param name="Fields">Field values read or null if not read.</param>
        public TagRead(RFIDTag Tag, DateTime? Timestamp = null, string[] Fields = null)
        {
            _tag = Tag;
            _timestamp = Timestamp;
            _fields = Fields;
        }

        public RFIDTag Tag { get { return _tag; } }
        public DateTime? Timestamp { get { return _timestamp; } }

        /// <summary>
        /// Fields is the only settable member, so field values can be attached after the read is
        /// made; because TagRead is a struct, setting it on a returned copy changes only that copy.
        /// </summary>
        public string[] Fields { get { return _fields; } set { _fields = value; } }
    }
}
