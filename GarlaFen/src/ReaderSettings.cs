/*
 * Keeps the reader's configuration as three packed integer words: the tag-code output format, the
 * Bluetooth and power options, and the code memory settings. It also holds a power-on time and two
 * Bluetooth strings, and exposes each bit field as a typed property. Bulk setters such as
 * IdCodeFormat load a whole word and store it as the original too, while single-field setters
 * change only the working copy. Each *_HasChanged property therefore reports whether anything
 * differs from what was last loaded. Every setter that changes a value calls OnPropertyChanged,
 * which raises PropertyChanged only while events are enabled; the constructor and BeginUpdate
 * switch them off.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GarlaFen
{
  /// <summary>
  /// ReaderSettings class
  /// Used for the ReaderEvent.Settings property
  /// </summary>
  public class ReaderSettings : INotifyPropertyChanged
  {
    #region "Bit masks definitions"

    /// <summary>	
    /// Bit masks
    /// </summary>
    /// <value>Defines the Idcode format to be sent
    /// "New Initial Character" ///
    /// <remarks>MASK_InitialCharacter = 0x00000007</remarks>	
    /// <seealso cref="InitialCharacterValues"/>
    ///
    /// "New Record delimiter Character" ///
    /// <remarks>MASK_RecordDelimiter = 0x00000098</remarks>	
    /// <seealso cref="RecordDelimiterCharacterValues"/>
    ///
    /// "New TagTypeIdentifier" ///
    /// <remarks>MASK_TagTypeIdentifierStyle = 0x00000060</remarks>	
    /// <seealso cref="TagTypeIdentifierValues"/>
    ///
    /// "New Country_Code" ///
    /// <remarks>MASK_CountryCodeIsNumeric = 0x00000100</remarks>	
    /// <seealso cref="CountryCodeIsNumeric"/>
    ///
    /// "New Idcode" ///
    /// <remarks>MASK_LeadingZero = 0x00000200</remarks>	
    /// <seealso cref="LeadingZero"/>
    ///
    /// "New Transmit format" ///
    /// <remarks>MASK_RawFormat         = 0x00000400</remarks>	
    /// <seealso cref="RawFormat"/>
    ///
    /// "New Command prompt" ///
    /// <remarks>MASK_SendCommandPrompt = 0x00000800</remarks>	
    /// <seealso cref="SendCommandPrompt"/>
    ///
    /// "New Send duplicate" ///
    /// <remarks>MASK_SendDuplicatesNew = 0x00003000</remarks>	
    /// <seealso cref="SendDuplicatesNew"/>
    ///
    /// "New Transmit Format" ///
    /// <remarks>MASK_TransmitHexa      = 0x00010000</remarks>	
    /// <seealso cref="TransmitHexa"/>
    ///
    /// "New SendDuplicate" ///
    /// <remarks>MASK_SendDuplicates = 0x00040000</remarks>	
    /// <seealso cref="SendDuplicates"/>
    ///
    /// "New Timestamp" ///
    /// <remarks>MASK_TimeStamp = 0x00080000</remarks>	
    /// <seealso cref="TimeStamp"/>
    ///
    /// </value>

    const int MASK_InitialCharacter = 0x00000007; ///< initial character
    /// <summary>
    /// The record delimiter mask 0x98 covers bits 3, 4 and 7, which are not adjacent. Bits 5 and 6
    /// between them belong to MASK_TagTypeIdentifierStyle (0x60) and bits 0 to 2 to
    /// MASK_InitialCharacter, so the three masks share the low byte without overlapping.
    /// </summary>
    const int MASK_RecordDelimiter = 0x00000098; ///< record delimiter character
    const int MASK_TagTypeIdentifierStyle = 0x00000060; ///< tag type identifier
    const int MASK_CountryCodeIsNumeric = 0x0000100; ///< country code numeric
    const int MASK_LeadingZero = 0x00000200; ///< leading zero
    const int MASK_RawFormat = 0x00000400; ///< sequential-converted
    const int MASK_SendCommandPrompt = 0x00000800; ///< command prompt
    const int MASK_SendDuplicatesNew = 0x00003000; ///< hide duplicate
    const int MASK_TransmitHexa = 0x00010000; ///< transmit format
    const int MASK_SendDuplicates = 0x00040000; ///< issue duplicate
    /// <summary>
    /// Bits 14, 15, 17 and 20 to 23 of the 24 bits kept by IdCodeFormat belong to no mask here.
    /// They stay as loaded, and no single-field setter alters them.
    /// </summary>
    const int MASK_TimeStamp = 0x00080000; ///< time stamp

    /// <summary>
    /// Applies to m_iIdCodeMemorySetings, not to m_iIdCodeFormat, so it may reuse bit positions of
    /// the format masks above (here bits 4 to 7).
    /// </summary>
    const int MASK_SearchDuplicates = 0x000000F0; ///< search duplicates

    /// <summary>
    /// These five masks apply to m_iVariousSettings. The same numbers in m_iIdCodeFormat (0x04,
    /// 0x40, 0x80, 0x400) are unrelated fields there, so a mask must only be used with the word it
    /// belongs to.
    /// </summary>
    const int MASK_PowerOnReading = 0x0000001;
    const int MASK_BluetoothOn = 0x00000004;
    const int MASK_BluetoothMasterMode = 0x000000040;
    const int MASK_BluetoothPairing = 0x0000080;
    const int MASK_ContinuousReading = 0x0000400;

    #endregion "Bit masks definition"

    #region "Private data"

    /// <summary>
    /// There is one lock per packed word, so the read-modify-write in one bit setter cannot
    /// interleave with another bit setter of the same word. The getters, the bulk word setters and
    /// the other fields take no lock.
    /// </summary>
    private object m_oLock_VariousSettings = new object();
    private object m_oLockIdCodeMemorySetings = new object();
    private object m_oLockIdCodeFormat = new object();


    /// <summary>
    /// Working copy of the output-format word, changed by the single-field properties. Only its low
    /// 24 bits are kept when it is loaded through IdCodeFormat.
    /// </summary>
    private int m_iIdCodeFormat;
    /// <summary>
    /// Holds the value as last loaded through IdCodeFormat; only that setter writes it, and
    /// IdCodeFormat_HasChanged compares the working copy against it.
    /// </summary>
    private int m_iIdCodeFormat_Orig;

    /// <summary>
    /// A level with no original copy, read through both IdBufferFreeLevel and MemoryFreeLevel.
    /// </summary>
    private int m_iIdBufferFreeLevel;

    /// <summary>
    /// Working copy of the options word holding PowerOnReading, the Bluetooth flags and
    /// ContinuousReading. Its _Orig twin is written only by the VariousSettings setter.
    /// </summary>
    private int m_iVariousSettings; 
    private int m_iVariousSettings_Orig;

    /// <summary>
    /// A level with no original copy, read through both IdMemoryFillLevel and MemoryFillLevel.
    /// </summary>
    private int m_iIdMemoryFillLevel; 
    
    /// <summary>
    /// Working copy of the memory settings word (low 8 bits when loaded), whose SearchDuplicates
    /// field sits in bits 4 to 7. Its _Orig twin is written only by the IdCodeMemorySetings setter.
    /// </summary>
    private int m_iIdCodeMemorySetings;
    private int m_iIdCodeMemorySetings_Orig;


    /// <summary>
    /// The TimeOn property changes only this working copy. Set_TimeOn clamps to 0..255 and writes
    /// both this and the original.
    /// </summary>
    private int m_iTimeOn;
    private int m_iTimeOn_Orig;

    /// <summary>
    /// Both the property and Set_BluetoothPairingID store this in upper case, so the ordinal
    /// comparison in BluetoothPairingID_HasChanged does not depend on the case the caller used.
    /// </summary>
    private string m_sBluetoothPairingID;
    private string m_sBluetoothPairingID_Orig;
    /// <summary>
    /// Kept exactly as given, so a change of case alone counts as a change for
    /// BluetoothReaderName_HasChanged.
    /// </summary>
    private string m_sBluetoothReaderName;
    private string m_sBluetoothReaderName_Orig;


    #endregion "Private data"

    #region "event for parameter change handling"

    /// <summary>
    /// Bits for m_iCanRaiseEvent
    /// </summary>
    /// <value>If true, settings are marked as modified if changed.
    /// It is set to <c>true</c> when the object constructor has returned or after a manual call of the <c>EndUpdate</c> method.
    /// If changes are made to the ReaderSettings commands and bits,
    /// then changes should be made within a BeginUpdate and EndUpdate block.
    /// <code>
    /// settings.BeginUpdate();
    /// settings.TransmitHexa = true;
    /// settings.IdCodeFormat = 0xff;
    /// settings.EndUpdate();
    /// </code>
    /// <para>The following steps are required:</para>
    /// <list type="bullet">
    /// <item><description><see cref="CanRaiseEvents">m_iCanRaiseEvent</see> must be true AND</description></item>
    /// <item><description>there must be an eventhandler set with: <see cref="ReaderSettings.PropertyChanged">OnPropertyChanged</see></description></item>
    /// </list>
    /// </value>

    private bool m_bCanRaiseEvent; ///< if true, property changes raise the PropertyChanged event
    /// <summary>
    /// Raised once per affected property name. A bulk setter such as IdCodeFormat raises it once
    /// for every field packed into its word.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion "event for parameter change handling"


    #region "Accessors to member variables: InitialCharacter"

    /// <summary>
    /// Sequence of character used at the begin of each transmission
    /// </summary>
    /// <value>The current value can be read/changed with the InitialCharacter property</value>
    /// <seealso cref="InitialCharacterValues"/>
    public InitialCharacterValues InitialCharacter
    {
      get
      {
        // The masked bits are not shifted, so the enum numbers must equal the raw bit pattern;
        // e.g. a word of 0x2A gives 0x2A & 0x07 = 2.
        return (InitialCharacterValues)(m_iIdCodeFormat & MASK_InitialCharacter);
      }
      set
      {
        // Comparing with the current value first means that assigning the value already held
        // changes nothing and raises no event.
        if (InitialCharacter != value)
        {
          int iValue = (int)value;
          lock (m_oLockIdCodeFormat)
          {
            // Clears the field's bits and ORs the new value in unshifted. E.g. word 0x2A with
            // value 5 gives (0x2A & ~0x07) | 5 = 0x2D, leaving other fields and the original copy
            // untouched, so IdCodeFormat_HasChanged then reports true. The enum value must lie
            // within the mask because it is OR-ed in without masking.
            m_iIdCodeFormat = (m_iIdCodeFormat & ~MASK_InitialCharacter) | iValue;
          }
          // Raised after the lock is released, so listeners run without holding
          // m_oLockIdCodeFormat.
          OnPropertyChanged("InitialCharacter");
        }
      }
    }
    
    /// <summary>
    /// Accessors to member variables: RecordDelimiterCharacter
    /// </summary>

    /// <value>Defines the sequence of character used at the end of each transmission </value>
    /// <remarks>The current value can be read/changed with the RecordDelimiterCharacter property</remarks>	
    /// <seealso cref="RecordDelimiterCharacterValues"/>
    public RecordDelimiterCharacterValues RecordDelimiterCharacter
    {
      get
      {
        // The mask spans bits 3, 4 and 7, and the result keeps those bits in place; e.g. word 0x2A
        // gives 0x2A & 0x98 = 0x08, so the enum values must be these raw bit combinations.
        return (RecordDelimiterCharacterValues)(m_iIdCodeFormat & MASK_RecordDelimiter);
      }
      set
      {
        if (RecordDelimiterCharacter != value)
        {
          int iValue = (int)value;
          lock (m_oLockIdCodeFormat)
          {
            // Any bits of the value outside 0x98 would land in the neighbouring fields, since the
            // value is OR-ed in without masking.
            m_iIdCodeFormat = (m_iIdCodeFormat & ~MASK_RecordDelimiter) | iValue;
          }
          OnPropertyChanged("RecordDelimiterCharacter");
        }
      }
    }

    /// <summary>
    /// TagTypeIdentifier enum
    /// </summary>
    /// <value>Defines the sequence of character to be sent
    /// <code> 0: AA_XXXXXXXXXXXX_Z HH (Default)
    /// 1: AA XXXXXXXXXXXXZHH
    /// 2: AA_XXXXXXXXXXXX 
    /// 3: XXXXXXXXXXXX</code>
    /// <remarks>The current value can be read/changed with the <see cref="TagTypeIdentifier">TagTypeIdentifier</see> property</remarks>	
    /// <seealso cref="TagTypeIdentifierValues"/>
    /// </value>
    public TagTypeIdentifierValues TagTypeIdentifier
    {
      get
      {
        // The cast yields 0x00, 0x20, 0x40 or 0x60 rather than 0 to 3, so only enum members
        // holding those shifted numbers can match.
        return (TagTypeIdentifierValues)(m_iIdCodeFormat & MASK_TagTypeIdentifierStyle);
      }
      set
      {
        if (TagTypeIdentifier != value)
        {
          int iValue = (int)value;
          lock (m_oLockIdCodeFormat)
          {
            m_iIdCodeFormat = (m_iIdCodeFormat & ~MASK_TagTypeIdentifierStyle) | iValue;
          }
          OnPropertyChanged("TagTypeIdentifier");
        }
      }
    }
    /// <summary>
    /// Country Code is numerique or alphabetic
    /// </summary>
    public bool CountryCodeIsNumeric
    {
      get
      {
        // A flag reads true only if its single bit is set; all the boolean properties use this
        // same mask-equals-mask test.
        return (m_iIdCodeFormat & MASK_CountryCodeIsNumeric) == MASK_CountryCodeIsNumeric;
      }
      set
      {
        if (CountryCodeIsNumeric != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            // Sets or clears only this bit. Everything else in the word, including the bits no
            // property reads, stays as it was.
            if (value)
              m_iIdCodeFormat |= MASK_CountryCodeIsNumeric;
            else
              m_iIdCodeFormat &= ~MASK_CountryCodeIsNumeric;
          }
          OnPropertyChanged("CountryCodeIsNumeric");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: LeadingZero
    /// </summary>
    public bool LeadingZero
    {
      get
      {
        return (m_iIdCodeFormat & MASK_LeadingZero) == MASK_LeadingZero;
      }
      set
      {
        if (LeadingZero != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_LeadingZero;
            else
              m_iIdCodeFormat &= ~MASK_LeadingZero;
          }
          OnPropertyChanged("LeadingZero");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: RawFormat
    /// </summary>
    public bool RawFormat
    {
      get
      {
        return (m_iIdCodeFormat & MASK_RawFormat) == MASK_RawFormat;
      }
      set
      {
        if (RawFormat != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_RawFormat;
            else
              m_iIdCodeFormat &= ~MASK_RawFormat;
          }
          OnPropertyChanged("RawFormat");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: SendCommandPrompt
    /// </summary>
    public bool SendCommandPrompt
    {
      get
      {
        return (m_iIdCodeFormat & MASK_SendCommandPrompt) == MASK_SendCommandPrompt;
      }
      set
      {
        if (SendCommandPrompt != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_SendCommandPrompt;
            else
              m_iIdCodeFormat &= ~MASK_SendCommandPrompt;
          }
          OnPropertyChanged("SendCommandPrompt");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: SendDuplicatesNew enum
    /// </summary>
    public SendDuplicatesNew SendDuplicatesNew
    {
      get
      {
        // Yields 0x0000, 0x1000, 0x2000 or 0x3000, so only enum members holding those shifted
        // numbers can match.
        return (SendDuplicatesNew)(m_iIdCodeFormat & MASK_SendDuplicatesNew);
      }
      set
      {
        if (this.SendDuplicatesNew!=value)
        {
          int iValue = (int)value;
          lock (m_oLockIdCodeFormat)
          {
            m_iIdCodeFormat = (m_iIdCodeFormat & ~MASK_SendDuplicatesNew) | iValue;
          }
          OnPropertyChanged("SendDuplicatesNew");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: TransmitHexa
    /// </summary>
    public bool TransmitHexa
    {
      get
      {
        return (m_iIdCodeFormat & MASK_TransmitHexa) == MASK_TransmitHexa;
      }
      set
      {
        if (TransmitHexa != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_TransmitHexa;
            else
              m_iIdCodeFormat &= ~MASK_TransmitHexa;
          }
          OnPropertyChanged("TransmitHexa");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: SendDuplicates
    /// </summary>
    public bool SendDuplicates
    {
      get
      {
        return (m_iIdCodeFormat & MASK_SendDuplicates) == MASK_SendDuplicates;
      }
      set
      {
        if (SendDuplicates != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_SendDuplicates;
            else
              m_iIdCodeFormat &= ~MASK_SendDuplicates;
          }
          OnPropertyChanged("SendDuplicates");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: TimeStamp
    /// </summary>
    public bool TimeStamp
    {
      get
      {
        return (m_iIdCodeFormat & MASK_TimeStamp) == MASK_TimeStamp;
      }
      set
      {
        if (TimeStamp != value)
        {
          lock (m_oLockIdCodeFormat)
          {
            if (value)
              m_iIdCodeFormat |= MASK_TimeStamp;
            else
              m_iIdCodeFormat &= ~MASK_TimeStamp;
          }
          OnPropertyChanged("TimeStamp");
        }
      }
    }

    /// <summary>
    /// Read-only. It returns the same field as IdBufferFreeLevel, so both always report the same
    /// value.
    /// </summary>
    public int MemoryFreeLevel
    {
      //This property is obsoleted!!!
      //Use IdBufferFreeLevel property instead 
      //but keep it for backward compatibility
      get
      {
        return m_iIdBufferFreeLevel;
      }
    }

    /// <summary>
    /// Accessors to member variables: PowerOnReading
    /// </summary>

    public bool PowerOnReading
    {
      get
      {
        return (m_iVariousSettings & MASK_PowerOnReading) == MASK_PowerOnReading;
      }
      set
      {
        if (PowerOnReading != value)
        {
          lock (m_oLock_VariousSettings)
          {
            // Only this bit changes, and m_iVariousSettings_Orig keeps the loaded value.
            // VariousSettings_HasChanged is therefore true until the bit returns to its loaded
            // state or the word is loaded again.
            if (value)
              m_iVariousSettings |= MASK_PowerOnReading;
            else
              m_iVariousSettings &= ~MASK_PowerOnReading;
          }
          OnPropertyChanged("PowerOnReading");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: BluetoothOn
    /// </summary>
    public bool BluetoothOn
    {
      get
      {
        return (m_iVariousSettings & MASK_BluetoothOn) == MASK_BluetoothOn;
      }
      set
      {
        if (BluetoothOn != value)
        {
          lock (m_oLock_VariousSettings)
          {
            if (value)
              m_iVariousSettings |= MASK_BluetoothOn;
            else
              m_iVariousSettings &= ~MASK_BluetoothOn;
          }
          OnPropertyChanged("BluetoothOn");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: BluetoothMasterMode
    /// </summary>
    public bool BluetoothMasterMode
    {
      get
      {
        return (m_iVariousSettings & MASK_BluetoothMasterMode) == MASK_BluetoothMasterMode;
      }
      set
      {
        if (BluetoothMasterMode != value)
        {
          lock (m_oLock_VariousSettings)
          {
            if (value)
              m_iVariousSettings |= MASK_BluetoothMasterMode;
            else
              m_iVariousSettings &= ~MASK_BluetoothMasterMode;
          }
          OnPropertyChanged("BluetoothMasterMode");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: BluetoothPairing
    /// </summary>
    public bool BluetoothPairing
    {
      get
      {
        return (m_iVariousSettings & MASK_BluetoothPairing) == MASK_BluetoothPairing;
      }
      set
      {
        if (BluetoothPairing != value)
        {
          lock (m_oLock_VariousSettings)
          {
            if (value)
              m_iVariousSettings |= MASK_BluetoothPairing;
            else
              m_iVariousSettings &= ~MASK_BluetoothPairing;
          }
          OnPropertyChanged("BluetoothPairing");
        }
      }
    }
    /// <summary>
    /// Accessors to member variables: ContinuousReading
    /// </summary>
    public bool ContinuousReading
    {
      get
      {
        return (m_iVariousSettings & MASK_ContinuousReading) == MASK_ContinuousReading;
      }
      set
      {
        if (ContinuousReading != value)
        {
          lock (m_oLock_VariousSettings)
          {
            if (value)
              m_iVariousSettings |= MASK_ContinuousReading;
            else
              m_iVariousSettings &= ~MASK_ContinuousReading;
          }
          OnPropertyChanged("ContinuousReading");
        }
      }
    }
    /// <summary>
    /// Read-only. It returns the same field as IdMemoryFillLevel, so both always report the same
    /// value.
    /// </summary>
    public int MemoryFillLevel
    {
      //This property is obsoleted!!!
      //The IdMemoryFillLevel property shall be used instead 
      //but keep it for backward compatibility
      get
      {
        return m_iIdMemoryFillLevel;
      }
    }
    /// <summary>
    /// Accessors to member variables: SearchDuplicates enum
    /// </summary>
    public SearchDuplicatesLevel SearchDuplicates
    {
      get
      {
        // Yields a multiple of 0x10 from 0x00 to 0xF0, so only enum members holding those shifted
        // numbers can match.
        return (SearchDuplicatesLevel)(m_iIdCodeMemorySetings & MASK_SearchDuplicates);
      }
      set
      {
        if (SearchDuplicates != value)
        {
          int iValue = (int)value;
          lock (m_oLockIdCodeMemorySetings)
          {
            // Takes the memory settings lock, not the format lock, because it writes a different
            // word.
            m_iIdCodeMemorySetings = (m_iIdCodeMemorySetings & ~MASK_SearchDuplicates) | iValue;
          }
          OnPropertyChanged("SearchDuplicates");
        }
      }
    }

    #endregion "Accessors to member variables"

    #region "status mechanism: IdCodeFormat, IdBufferFreeLevel, VariousSettings, IdMemoryFillLevel, IdCodeMemorySetings"


    /// <summary>
    /// Accessors to status variable: IdCodeFormat
    /// </summary>
    public int IdCodeFormat
    {
      get
      {
        return m_iIdCodeFormat;
      }
      set
      {
        //Mask1: ~0xFF000000. The new ReaderSetting synchronizes the internal variables with
        //the external variables of the Reader (<INTERNAL_parameters> fields).
        //Unfortunately inside this field a variable has 8 bits.
        //We use a 32 bit variable. So the top 8 bits must be masked off. 
        //See ReaderDLL API pages 19-20.
        m_iIdCodeFormat = value & 0x00ffffff;
        // The original gets the same masked value as the working copy, so IdCodeFormat_HasChanged
        // is false right after a load; e.g. loading 0x12345678 stores 0x345678 in both.
        m_iIdCodeFormat_Orig = value & 0x00ffffff;

        // Sends one notification per packed field, since any of them may have changed. With events
        // disabled, as in the constructor, none are raised.
        OnPropertyChanged("InitialCharacter");
        OnPropertyChanged("RecordDelimiterCharacter");
        OnPropertyChanged("TagTypeIdentifier");
        OnPropertyChanged("CountryCodeIsNumeric");
        OnPropertyChanged("LeadingZero");
        OnPropertyChanged("RawFormat");
        OnPropertyChanged("SendCommandPrompt");
        OnPropertyChanged("SendDuplicatesNew");
        OnPropertyChanged("TransmitHexa");
        OnPropertyChanged("SendDuplicates");
        OnPropertyChanged("TimeStamp");
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool IdCodeFormat_HasChanged
    {
      get
      {
        // True once a single-field setter has changed any bit since the last load. It turns false
        // again if the bits are set back to the loaded pattern.
        return (m_iIdCodeFormat != m_iIdCodeFormat_Orig);
      }
    }

    /// <summary>
    /// Accessors to status variable: IdBufferLevel
    /// </summary>
    public int IdBufferFreeLevel
    {
      get
      {
        return m_iIdBufferFreeLevel;
      }
      set
      {
        // Stored as given, with no range check and no change test, so assigning the same value
        // still raises the event.
        m_iIdBufferFreeLevel = value;
        OnPropertyChanged("IdBufferFreeLevel");
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool IdBufferFreeLevel_HasChanged
    {
      get
      {
        // Levels have no original copy, so this is always false.
        return (false);
      }
    }
    /// <summary>
    /// Accessors to status variable: IdBufferFreeLevel
    /// </summary>
    public void Set_IdBufferFreeLevel(int new_IdBufferFreeLevel)
    {
      // Does the same as the IdBufferFreeLevel setter.
      m_iIdBufferFreeLevel = new_IdBufferFreeLevel;
      OnPropertyChanged("IdBufferFreeLevel");
    }

    /// <summary>
    /// Accessors to status variable: VariousSettings
    /// </summary>
    public int VariousSettings
    {
      get
      {
        return m_iVariousSettings;
      }
      set
      {
        // Only the low 16 bits are kept, and the original gets the same value. E.g. 0x00050405
        // becomes 0x0405, which sets PowerOnReading, BluetoothOn and ContinuousReading, and
        // VariousSettings_HasChanged reads false.
        m_iVariousSettings = value & 0x0000ffff;
        m_iVariousSettings_Orig = value & 0x0000ffff;

        // Notifies every flag packed in this word.
        OnPropertyChanged("PowerOnReading");
        OnPropertyChanged("BluetoothOn");
        OnPropertyChanged("BluetoothMasterMode");
        OnPropertyChanged("BluetoothPairing");
        OnPropertyChanged("ContinuousReading");
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool VariousSettings_HasChanged
    {
      get
      {
        return (m_iVariousSettings != m_iVariousSettings_Orig);
      }
    }

    /// <summary>
    /// Accessors to status variable: IdMemoryFillLevel
    /// </summary>
    public int IdMemoryFillLevel
    {
      get
      {
        return m_iIdMemoryFillLevel;
      }
      set
      {
        // Like Set_IdMemoryFillLevel, it stores with no check and always raises the event.
        m_iIdMemoryFillLevel = value;
        OnPropertyChanged("IdMemoryFillLevel");
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool IdMemoryFillLevel_HasChanged
    {
      get
      {
        // The fill level has no original copy, so this is always false.
        return (false);
      }
    }
    /// <summary>
    /// Accessors to status variable: IdMemoryFillLevel
    /// </summary>
    public void Set_IdMemoryFillLevel(int new_iIdMemoryFillLevel)
    {
      m_iIdMemoryFillLevel = new_iIdMemoryFillLevel;
      OnPropertyChanged("IdMemoryFillLevel");
    }

    /// <summary>
    /// Accessors to status variable: IdCodeMemorySetings
    /// </summary>
    public int IdCodeMemorySetings
    {
      get
      {
        return m_iIdCodeMemorySetings;
      }
      set
      {
        // Only the low 8 bits are kept, in both copies; e.g. 0x1A3 becomes 0xA3, whose
        // SearchDuplicates field is 0xA0.
        m_iIdCodeMemorySetings = value & 0x000000ff;
        m_iIdCodeMemorySetings_Orig = value & 0x000000ff;

        OnPropertyChanged("SearchDuplicates");
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool IdCodeMemorySetings_HasChanged
    {
      get
      {
        // After a load, only SearchDuplicates writes the working copy, so this reflects a change
        // in bits 4 to 7.
        return (m_iIdCodeMemorySetings != m_iIdCodeMemorySetings_Orig);
      }
    }

    /// <summary>
    /// Accessors to status variable: TimeOn
    /// </summary>
    public int TimeOn
    {
      get
      {
        return m_iTimeOn;
      }
      set
      {
        // Changes only the working copy, with no clamping unlike Set_TimeOn. TimeOn_HasChanged
        // stays true until the value matches the original again.
        if (m_iTimeOn != value)
        {
          m_iTimeOn = value;
          OnPropertyChanged("TimeOn");
        }
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool TimeOn_HasChanged
    {
      get
      {
        // The original keeps the field default of 0 until Set_TimeOn is called.
        return (m_iTimeOn != m_iTimeOn_Orig);
      }
    }
    /// <summary>
    /// Accessors to status variable: TimeOn (instantly updates the saved version)
    /// </summary>
    public void Set_TimeOn(int new_TimeOn)
    {
      // Clamps to 0..255; e.g. -5 becomes 0 and 300 becomes 255.
      if (new_TimeOn < 0)
        new_TimeOn = 0;
      else if (new_TimeOn > 255)
        new_TimeOn = 255;

      // Writing both copies marks the value as saved, so TimeOn_HasChanged is false afterwards.
      m_iTimeOn = new_TimeOn;
      m_iTimeOn_Orig = new_TimeOn;
      // Raised even when the value did not change.
      OnPropertyChanged("TimeOn");
    }

    /// <summary>
    /// Accessors to status variable: BluetoothPairingID
    /// </summary>

    public string BluetoothPairingID
    {
      get
      {
        return m_sBluetoothPairingID;
      }
      set
      {
        // The comparison ignores case, so assigning the stored address in another case triggers
        // neither validation nor an event.
        if (0 != String.Compare(m_sBluetoothPairingID, value, true/*ignore case*/))
        {
          // Null and empty skip the check and clear the address. Any other value must be exactly
          // 12 characters, each a hexadecimal digit or '?' in either case, or the setter throws
          // and keeps the stored value.
          if (!String.IsNullOrEmpty(value) &&
              !m_oValidateBluetoothPairingID.IsMatch(value))
            throw new ArgumentOutOfRangeException("BluetoothPairingID", "This is not a valid Bluetooth device address");

          // Null is stored as an empty string and letters are upper-cased; e.g. "00a1b2c3d4e5"
          // becomes "00A1B2C3D4E5".
          m_sBluetoothPairingID = (value ?? String.Empty).ToUpper();

          OnPropertyChanged("BluetoothPairingID");
        }
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool BluetoothPairingID_HasChanged
    {
      get
      {
        // This ordinal comparison works because both copies are stored in upper case.
        return (m_sBluetoothPairingID != m_sBluetoothPairingID_Orig);
      }
    }
    /// <summary>
    /// Accessors to status variable: BluetoothPairingID
    /// </summary>
    public void Set_BluetoothPairingID(String new_BluetoothPairingID)
    {
      // Unlike the property, this does no validation, and the argument must not be null because
      // ToUpper is called on it. Both copies get the same upper-case value, so
      // BluetoothPairingID_HasChanged becomes false.
      m_sBluetoothPairingID = new_BluetoothPairingID.ToUpper();
      m_sBluetoothPairingID_Orig = new_BluetoothPairingID.ToUpper();
      OnPropertyChanged("BluetoothPairingID");
    }

    /// <summary>
    /// Accessors to status variable: BluetoothReaderName
    /// </summary>
    public String BluetoothReaderName
    {
      get
      {
        return (m_sBluetoothReaderName);
      }
      set
      {
        // The comparison is case-sensitive, so "Reader" and "READER" count as different names. The
        // value, including null, is stored as given.
        if (0 != String.Compare(m_sBluetoothReaderName, value, false/*case sensitive*/))
        {
          m_sBluetoothReaderName = value;
          OnPropertyChanged("BluetoothReaderName");
        }
      }
    }
    /// <summary>
    /// Check if there are unsaved changes
    /// </summary>
    public bool BluetoothReaderName_HasChanged
    {
      get
      {
        return (m_sBluetoothReaderName != m_sBluetoothReaderName_Orig);
      }
    }
    /// <summary>
    /// Accessors to status variable: BluetoothReaderName
    /// </summary>
    public void Set_BluetoothReaderName(String new_sBluetoothReaderName)
    {
      // Writes both copies with no check, marking the name as saved, and raises the event even if
      // nothing changed.
      m_sBluetoothReaderName = new_sBluetoothReaderName;
      m_sBluetoothReaderName_Orig = new_sBluetoothReaderName;
      OnPropertyChanged("BluetoothReaderName");
    }

    #endregion "status mechanism: IdCodeFormat, IdBufferFreeLevel, VariousSettings, IdMemoryFillLevel, IdCodeMemorySetings, "

    #region "Constructor and object update methods: Constructor, BeginUpdate, EndUpdate, add_PropertyChanged, remove_PropertyChanged, OnPropertyChanged" 

    /// <summary>
    /// Regex for Bluetooth pairing ID.
    /// </summary>
    Regex m_oValidateBluetoothPairingID;
    #region "Constructor, BeginUpdate, EndUpdate"

    /// <summary>
    /// ReaderSettings constructor
    /// </summary>
    public ReaderSettings()
    {
      //Turn off events during construction
      m_bCanRaiseEvent= false;
      // Created before any setter runs, because the BluetoothPairingID setter uses it. The anchors
      // with {12} require the whole string to be 12 characters.
      m_oValidateBluetoothPairingID = new Regex("^[0-9A-F?]{12}$", RegexOptions.IgnoreCase);

      // The bulk setters write working and original copies together, so a new object reports no
      // unsaved changes. Events are off at this point, so no listener is notified.
      IdCodeFormat = 0;
      // Both levels start at -1, which their setters store without any check.
      IdBufferFreeLevel = -1;
      VariousSettings = 0;
      IdMemoryFillLevel = -1;
      IdCodeMemorySetings = 0;
      Set_BluetoothReaderName(String.Empty);
      Set_BluetoothPairingID(String.Empty);
      

      //Turn back on events for further changes
      m_bCanRaiseEvent= true;
    }

    /// <summary>
    /// BeginUpdate
    /// </summary>
    /// <remarks>There is no need to call this method, the update will be done automatically</remarks>

    ///
    public void BeginUpdate()
    {
      // Only turns off notifications: setters still change the fields and the HasChanged results,
      // and dropped notifications are not replayed. EndUpdate sets the flag back.
      m_bCanRaiseEvent= false;
    }
    /// <summary>
    /// EndUpdate
    /// </summary>
    /// <remarks>There is no need to call this method, the update will be done automatically</remarks>

    public void EndUpdate()
    {
      m_bCanRaiseEvent= true;
    }
    /// <summary>
    /// CanRaiseEvents parameter
    /// </summary>
    /// <value>True if and event can be raised, i.e. EndUpdate has been called</value>
    /// <remarks>There is no need to call this method, the update will be done automatically</remarks>

    public bool CanRaiseEvents
    { get { return m_bCanRaiseEvent; } }
    #endregion "Constructor, BeginUpdate, EndUpdate"

    #region "EffectiveRaisePropertyChanged"
    /// <summary>
    /// Event of OnPropertyChanged
    /// </summary>
    /// <value>Raises the PropertyChanged event for the given property
    /// when events are enabled and a handler is attached. </value>
    
    protected void OnPropertyChanged(String propertyName)
    {
      // Needs both the flag and at least one subscriber; with events off, the notification is
      // dropped rather than queued.
      if (m_bCanRaiseEvent && (PropertyChanged != null))
      {
        try
        {
          // Any exception from a handler is swallowed, so a setter never fails because of a
          // listener. Handlers after a throwing one in the invocation list are not called for that
          // change.
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        catch
        {
          //ignore all errors - this gets called from
          //property setters of this object. Can't have this call throwing errors.
        }
      }
    }
    #endregion "#region EffectiveRaisePropertyChanged"


    #endregion "#region IPropertyChanged Members"
  }
}
