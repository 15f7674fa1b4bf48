/*
 * Declares the shared vocabulary for RFID reader drivers. It holds enums for reader output and
 * duplicate settings, tag type codes and configuration variable types, and a set of optional
 * capability interfaces. A reader class can implement these for configuration, session names, data
 * entry lists, file upload and comparison, Bluetooth, profiles, language, clock and file deletion.
 * The setting enums are numeric codes whose values sit in separate bit ranges. A resource class at
 * the end looks up localized labels, most of them for configuration options, by key through one
 * cached ResourceManager.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using System.Collections.Generic;
using System.Windows.Forms;
using GarlaFen.Localization;


namespace GarlaFen
{
    /// <summary>
    /// Specify the opening character to be used for codes. Hexadecimal Values between 0 and 4.
    /// </summary>
    public enum InitialCharacterValues 
    {
        /// <summary>
        /// Values 0 through 4 fit in bits 0 to 2. That keeps them below the delimiter values, which
        /// start at bit 3, so the two sets never share a bit. init_None is 4, bit 2 on its own.
        /// </summary>
        init_Sharp = 0,
        init_L = 1,
        init_X = 2,
        init_G = 3,
        init_None = 4
    }

    /// <summary>
    /// Record delimieter character (part of end suffix) . Hexadecimal Values
    /// </summary>
    public enum RecordDelimiterCharacterValues
    {
        /// <summary>
        /// The delimiters step by 8 (0x00, 0x08, 0x10, 0x18), so they use only bits 3 and 4, and
        /// Space (24) has both bits set. Tabulator is 0, so it is also what an uninitialised field
        /// of this type reads as.
        /// </summary>
        Tabulator = 0,
        Semicolon = 8,
        Comma = 16,
        Space = 24,
        /// <summary>
        /// 0x80 is bit 7, outside the two delimiter bits, so it can be set together with any
        /// delimiter value. Comparing a combined value for equality with none will miss it when
        /// other bits are also set.
        /// </summary>
        none = 0x80
    }

    /// <summary>
    /// Specify wich RFID readers are displayed when reading
    /// </summary>
    public enum RfidDisplayFormat
    {
       /// <summary>
       /// The leading underscores are needed because a C# identifier cannot start with a digit. The
       /// values run 0 to 3 with no gaps, and _15Digit is the default.
       /// </summary>
       _15Digit = 0,
       _16Digit = 1,
       _27Digit = 2,
       Hex = 3
    }

    /// <summary>
    /// Detects duplicates counting backwards from the last code recorded in selected history windows
    /// </summary>
    public enum SearchDuplicatesLevel
    {
        /// <summary>
        /// All values live in bits 4 to 7. Every level except Last_Tag sets bit 4 (0x10), and bits
        /// 5 to 7 then count up from 0 to 7. For example, Last_25 is 0x10 (count 0), Last_50 is
        /// 0x30 (count 1) and All_Tags is 0xf0 (count 7). Last_Tag is 0x00, so it is the default.
        /// </summary>
        Last_Tag = 0x00,
        Last_25 = 0x10,
        Last_50 = 0x30,
        Last_75 = 0x50,
        Last_100 = 0x70,
        Last_200 = 0x90,
        Last_500 = 0xb0,
        Last_1000 = 0xd0,
        All_Tags = 0xf0
    }

    /// <summary>
    /// Set wether or not duplicate codes are sent when a code is re-read
    /// </summary>
    public enum SendDuplicatesNew
    {
        /// <summary>
        /// The two non-zero values are separate single bits, 12 (0x1000) and 13 (0x2000). They sit
        /// above any bit used by the byte-sized enums in this file. The combination 0x3000 has no
        /// name.
        /// </summary>
        Do_Not_Send_Repeats = 0,
        Send_Repeats = 0x1000,
        Send_Upond_ReRead = 0x2000
    }

    /// <summary>
    /// Used to select which tag type identifiers are to be sent out
    /// </summary>
    public enum TagTypeIdentifierValues 
    {
        /// <summary>
        /// Identifier selection uses bits 5 and 6, so it fits between the delimiter bits and the
        /// bit 7 "none" flag of RecordDelimiterCharacterValues. Valbelio = 0 means both bits are
        /// clear, and it is the default value.
        /// </summary>
        Valbelio = 0,
        /// <summary>
        /// Setting both identifier bits gives 0x60, which matches no member.
        /// </summary>
        TIRIS   = 0x20,
        none    = 0x40
    }

    /// <summary>
    /// The codes run 0 to 7 as explicit ints. Casting any other int still compiles and yields a
    /// value with no name. eTagType_Unknown is 0, so a default-initialised field reads as unknown.
    /// </summary>
    public enum eTagType : int
    {
        eTagType_Unknown = 0,
        eTagType_HDX = 1,
        eTagType_FDXB = 2,
        eTagType_HDXIND = 3,
        eTagType_FDXBIND = 4,
        eTagType_FDXA = 5,
        eTagType_AVID = 6,
        eTagType_TRV = 7
    }

    /// <summary>
    /// Variables travel as IConfigVariable objects. GetVariable and SetVariable return only a bool,
    /// so no variable value comes back through the return value.
    /// </summary>
    public interface IReaderConfig
    {
        IList<IConfigVariable> GetVariables();
        IList<IConfigVariable> GetBasicVariables();
        bool GetVariable(IConfigVariable var);
        bool SetVariable(IConfigVariable var);
        string GroupName(string group_id);
        ConfigIdCodeFormat[] GetAvailableFormats();
        /// <summary>
        /// ApplyFormat takes the same ConfigIdCodeFormat type that GetAvailableFormats lists, so a
        /// caller can pass back an element of that array.
        /// </summary>
        bool ApplyFormat(ConfigIdCodeFormat id);
    }

    /// <summary>
    /// Interface to implement the possibility to append Codes to names in the device
    ///</summary>
    public interface ISessionNames
    {
        /// <summary>
        /// Names are read as a whole list and added one string at a time. The only removal offered
        /// is ClearSessionNames, which takes no argument.
        /// </summary>
        List<string> GetSessionNames();
        bool AddSessionName(string item);
        bool ClearSessionNames();
    }

    /// <summary>
    /// Interface to implement the possibility to add entry list functionallity
    ///</summary>
    public interface IDataEntryList
    {
        /// <summary>
        /// Headers come back as DataEntryList objects, while reading and adding items use the int
        /// liste_index and plain strings.
        /// </summary>
        List<DataEntryList> GetDataEntryListHeaders();
        bool CreateDataEntryList(DataEntryList list);
        List<string> ReadDataEntryList(int liste_index);
        bool AddDataEntryItem(int liste_index, string item);
        bool ClearDataEntryLists();
        /// <summary>
        /// This takes an int array, so more than one list can be marked active in a single call.
        /// </summary>
        bool SetActiveDataEntryLists(int[] active_list);

        /// <summary>
        /// A settable switch kept apart from the list contents, so it can be toggled without
        /// changing any list.
        /// </summary>
        bool DataEntryEnabled { get; set; }
    }

    /// <summary>
    /// Interface to implement the possibility to Upload files to a website
    ///</summary>
    public interface IFileUpload
    {
        /// <summary>
        /// Uploads a reader file with the specified file    name. 
        /// </summary>
        /// <param name="file_name">file name</param>
        /// <param name="field_names">user field names on the    website</param>
        /// <param name="tags">the tags of the reader    file</param>
        object UploadFile(string file_name, string[] field_names,TagRead[] tags);

        /// <summary>
        /// Compares the last read session to a referenced file with the given alert.
        /// </summary>
        /// <param name="file_id">File-Id the Upload Functions return</param>
        /// <param name="alert">Comparison Alert Type</param>
        bool CompareSession(object file_id,CompareAction alert);

        /// <summary>
        /// Returns the maximum allowed userfields on the upload website
        /// </summary>
        int UploadUserfieldsMax { get; }

        /// <summary>
        /// Returns the maximum characters an userfield may contain
        /// </summary>
        int UploadUserfieldsMaxLength { get; }

        /// <summary>
        /// Returns the maximum allowed characters a filename may contain
        /// </summary>
        int UploadFilenameMaxLength { get; }

        /// <summary>
        /// Checks if this Device-Class is able to Compare Sessions
        /// </summary>
        bool CanCompareSessions { get; }
    }

    /// <summary>
    /// Interface for RFID Readers which support Bluetooth
    ///</summary>
    public interface IReaderBluetooth
    {
        /// <summary>
        /// BluetoothAddress can only be read. BluetoothDiscover returns a string-to-string
        /// Dictionary, so two results with the same key cannot both appear.
        /// </summary>
        string BluetoothAddress { get; }
        void BluetoothReset();
        Dictionary<string, string> BluetoothDiscover();
    }

    /// <summary>
    /// Interface for RFID Readers which are able to handle internal profiles
    ///</summary>
    public interface IReaderProfiles
    {
        /// <summary>
        /// Profiles are addressed only by their name string. The list call returns those names, and
        /// save, load and delete each return a bool.
        /// </summary>
        string[] GetProfileList();
        bool SaveProfile(string name);
        bool LoadProfile(string name);
        bool DeleteProfile(string name);
    }

    public interface IReaderLocalizable
    {
        /// <summary>
        /// The language is passed as a plain string. SetLanguage returns void, so the caller gets
        /// no result back from it.
        /// </summary>
        string GetLanguage();
        void SetLanguage(string language);
    }

    public interface IReaderClock
    {
        /// <summary>
        /// GetClock delivers the time through the ref argument and returns a bool. Because the
        /// argument is ref, C# requires the caller to assign dt before the call.
        /// </summary>
        bool GetClock(ref DateTime dt);
        bool SetClock(DateTime dt);
    }

    public interface IReaderDeleteFile
    {
        /// <summary>
        /// Takes a ReaderFile object rather than a file name.
        /// </summary>
        bool DeleteFile(ReaderFile file);
    }


    /// <summary>
    /// The implicit values are None = 0, Found = 1 and NotFound = 2, so None is the default.
    /// IFileUpload.CompareSession takes this type as its alert.
    /// </summary>
    public enum CompareAction
    {
        None,
        Found,
        NotFound
    }

    /// <summary>
    /// Enumeration of the variable types
    ///</summary>
    public enum ConfigVariableType : int
    {
        /// <summary>
        /// Numbering starts at 1 and the later members count up implicitly, from Byte = 2 to
        /// MACAddress = 11. No member is 0, so default(ConfigVariableType) is an unnamed 0 value.
        /// </summary>
        Boolean = 1,
        Byte,
        Short,
        Long,
        Header,
        ByteArray,
        Enumerate,
        EnumData,
        Time,
        String,
        MACAddress
    }
}
namespace GarlaFen.Localization {
    using System;
    
    
    /// <summary>
    ///   Ein stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Translations {
        /// <summary>
        /// Stays null until ResourceManager is first read, then holds the one manager every
        /// property below uses.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless Culture is set. With null, ResourceManager.GetString uses the current
        /// thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Suppresses the analysis warning for the internal constructor. Every member shown in this
        /// class is static, so nothing here creates an instance.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translations() {
        }
        
        /// <summary>
        ///   Gibt die vom Namen her zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built only on the first read and reused after that, so each
                // lookup does not create a new ResourceManager.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the manifest name of the embedded resources in this
                    // class's assembly. If the namespace or resource file is renamed without
                    // updating this string, lookups will find no resources.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GarlaFen.Localization.Translations", typeof(Translations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenlookups, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so setting Culture changes the language of every property
            // below, for all callers and threads.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each property passes a key spelled exactly like its own name, plus the shared
        /// resourceCulture. GetString returns null when the key is not found in that culture or its
        /// fallbacks.
        /// </summary>
        internal static string AFX100_BluetoothSettings {
            get {
                return ResourceManager.GetString("AFX100_BluetoothSettings", resourceCulture);
            }
        }
        
        internal static string AFX100_ReaderSettings {
            get {
                return ResourceManager.GetString("AFX100_ReaderSettings", resourceCulture);
            }
        }
        
        /// <summary>
        /// The GprPlus_ keys follow one pattern: a _OptionN key shares the number of its base key.
        /// For example, GprPlus_Config300 is followed by _Option1 to _Option4.
        /// </summary>
        internal static string GprPlus_Config1 {
            get {
                return ResourceManager.GetString("GprPlus_Config1", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config300 {
            get {
                return ResourceManager.GetString("GprPlus_Config300", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config300_Option1 {
            get {
                return ResourceManager.GetString("GprPlus_Config300_Option1", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config300_Option2 {
            get {
                return ResourceManager.GetString("GprPlus_Config300_Option2", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config300_Option3 {
            get {
                return ResourceManager.GetString("GprPlus_Config300_Option3", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config300_Option4 {
            get {
                return ResourceManager.GetString("GprPlus_Config300_Option4", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config301 {
            get {
                return ResourceManager.GetString("GprPlus_Config301", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config303 {
            get {
                return ResourceManager.GetString("GprPlus_Config303", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config306 {
            get {
                return ResourceManager.GetString("GprPlus_Config306", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config306_Option1 {
            get {
                return ResourceManager.GetString("GprPlus_Config306_Option1", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config306_Option2 {
            get {
                return ResourceManager.GetString("GprPlus_Config306_Option2", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config309 {
            get {
                return ResourceManager.GetString("GprPlus_Config309", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config313 {
            get {
                return ResourceManager.GetString("GprPlus_Config313", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config330 {
            get {
                return ResourceManager.GetString("GprPlus_Config330", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config331 {
            get {
                return ResourceManager.GetString("GprPlus_Config331", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config331_Option1 {
            get {
                return ResourceManager.GetString("GprPlus_Config331_Option1", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config331_Option2 {
            get {
                return ResourceManager.GetString("GprPlus_Config331_Option2", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config335 {
            get {
                return ResourceManager.GetString("GprPlus_Config335", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config338 {
            get {
                return ResourceManager.GetString("GprPlus_Config338", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config342 {
            get {
                return ResourceManager.GetString("GprPlus_Config342", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config4 {
            get {
                return ResourceManager.GetString("GprPlus_Config4", resourceCulture);
            }
        }
        
        internal static string GprPlus_Config92 {
            get {
                return ResourceManager.GetString("GprPlus_Config92", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two GprPlus_Group_ keys are group labels, separate from the numbered config keys.
        /// </summary>
        internal static string GprPlus_Group_Advanced_Settings {
            get {
                return ResourceManager.GetString("GprPlus_Group_Advanced_Settings", resourceCulture);
            }
        }
        
        internal static string GprPlus_Group_Basic_Settings {
            get {
                return ResourceManager.GetString("GprPlus_Group_Basic_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        /// The LPR_ block uses the same base and _OptionN pattern. Several numbers also appear
        /// under GprPlus_, such as 301, 303 and 306, but these are separate keys and can hold
        /// different text.
        /// </summary>
        internal static string LPR_Config1 {
            get {
                return ResourceManager.GetString("LPR_Config1", resourceCulture);
            }
        }
        
        internal static string LPR_Config124 {
            get {
                return ResourceManager.GetString("LPR_Config124", resourceCulture);
            }
        }
        
        internal static string LPR_Config124_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config124_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config124_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config124_Option2", resourceCulture);
            }
        }
        
        internal static string LPR_Config124_Option3 {
            get {
                return ResourceManager.GetString("LPR_Config124_Option3", resourceCulture);
            }
        }
        
        internal static string LPR_Config124_Option4 {
            get {
                return ResourceManager.GetString("LPR_Config124_Option4", resourceCulture);
            }
        }
        
        internal static string LPR_Config16 {
            get {
                return ResourceManager.GetString("LPR_Config16", resourceCulture);
            }
        }
        
        internal static string LPR_Config301 {
            get {
                return ResourceManager.GetString("LPR_Config301", resourceCulture);
            }
        }
        
        internal static string LPR_Config303 {
            get {
                return ResourceManager.GetString("LPR_Config303", resourceCulture);
            }
        }
        
        internal static string LPR_Config305 {
            get {
                return ResourceManager.GetString("LPR_Config305", resourceCulture);
            }
        }
        
        internal static string LPR_Config305_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config305_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config305_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config305_Option2", resourceCulture);
            }
        }
        
        internal static string LPR_Config306 {
            get {
                return ResourceManager.GetString("LPR_Config306", resourceCulture);
            }
        }
        
        internal static string LPR_Config306_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config306_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config306_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config306_Option2", resourceCulture);
            }
        }
        
        internal static string LPR_Config307 {
            get {
                return ResourceManager.GetString("LPR_Config307", resourceCulture);
            }
        }
        
        internal static string LPR_Config309 {
            get {
                return ResourceManager.GetString("LPR_Config309", resourceCulture);
            }
        }
        
        internal static string LPR_Config330 {
            get {
                return ResourceManager.GetString("LPR_Config330", resourceCulture);
            }
        }
        
        internal static string LPR_Config331 {
            get {
                return ResourceManager.GetString("LPR_Config331", resourceCulture);
            }
        }
        
        internal static string LPR_Config331_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config331_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config331_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config331_Option2", resourceCulture);
            }
        }
        
        internal static string LPR_Config332 {
            get {
                return ResourceManager.GetString("LPR_Config332", resourceCulture);
            }
        }
        
        internal static string LPR_Config332_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config332_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config332_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config332_Option2", resourceCulture);
            }
        }
        
        /// <summary>
        /// LPR_Config333 has three option keys, while most other entries in this block have two or
        /// four.
        /// </summary>
        internal static string LPR_Config333 {
            get {
                return ResourceManager.GetString("LPR_Config333", resourceCulture);
            }
        }
        
        internal static string LPR_Config333_Option1 {
            get {
                return ResourceManager.GetString("LPR_Config333_Option1", resourceCulture);
            }
        }
        
        internal static string LPR_Config333_Option2 {
            get {
                return ResourceManager.GetString("LPR_Config333_Option2", resourceCulture);
            }
        }
        
        internal static string LPR_Config333_Option3 {
            get {
                return ResourceManager.GetString("LPR_Config333_Option3", resourceCulture);
            }
        }
        
        internal static string LPR_Config335 {
            get {
                return ResourceManager.GetString("LPR_Config335", resourceCulture);
            }
        }
        
        internal static string LPR_Config342 {
            get {
                return ResourceManager.GetString("LPR_Config342", resourceCulture);
            }
        }
        
        internal static string LPR_Config4 {
            get {
                return ResourceManager.GetString("LPR_Config4", resourceCulture);
            }
        }
        
        internal static string LPR_Config92 {
            get {
                return ResourceManager.GetString("LPR_Config92", resourceCulture);
            }
        }
        
        /// <summary>
        /// The LPR_Group_ keys are the group labels for this block, kept apart from the numbered
        /// config keys.
        /// </summary>
        internal static string LPR_Group_Bluetooth_Settings {
            get {
                return ResourceManager.GetString("LPR_Group_Bluetooth_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        /// To add a label, add a resource entry whose key matches the new property's name. A key
        /// that exists only in the resource file cannot be reached through this class.
        /// </summary>
        internal static string LPR_Group_Reader_Settings {
            get {
                return ResourceManager.GetString("LPR_Group_Reader_Settings", resourceCulture);
            }
        }
    }
}
