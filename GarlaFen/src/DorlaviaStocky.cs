/*
 * Handles a reader that reports "UNITID(STOCKYV2)" to "id", downloading all its data in one "SA"
 * command. GetFileList parses the reply line by line, and each "Session N" line starts a new
 * group. Other lines each become one tag, and every non-empty group is stored in session_data with
 * a ReaderFile at the same index in files. GetFile only reads from that stored data, so
 * GetFileList must have run first. ClearMemory sends "CA".
 */
using System;
using System.Collections.Generic;
using InTheHand.Net.Sockets;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace GarlaFen
{
    //===============================================================================
    public class DorlaviaStocky : ReaderProtocol
    //===============================================================================
    {
        public override string ProtocolName { get { return "Dorlavia Stocky"; } }
        public override string DeviceID { get { return null; }}
        public override string DeviceName { get { return "Dorlavia Stocky"; } }
        public override string SoftwareVersion
        {
            get
            {
                string rx;
                
                // The version is fetched from the reader with "V" on every read of this property.
                if (!_connection.Command("V\r", 500, out rx, 50))
                {
                    return null;
                }
                string version;
                bool ret = CheckAndGetVersion(rx, out version);
                if (ret) return version;
                return null;               
            }                
        }

        private List<List<TagRead>> session_data;
        private List<ReaderFile> files;
        private List<TagRead> session;
        private int session_num;
        private string session_line_saved;

        private bool CheckAndGetVersion(string rx, out string version)
        {

            Regex rxVersion = new Regex(@"\d{2}.\d{2}.\d{2}.\d{2}\w");
            // Version text is taken as the 12 characters from the first '0'; a reply without '0',
            // or too short after it, has no version.
            int index = rx.IndexOf('0');
            version = null;
            if (index < 0 || rx.Length < index + 12)
                return false;
            version = rx.Substring(index, 12);
            return rxVersion.IsMatch(version);
        }

        //--------------------------------------------------------------------------
        public DorlaviaStocky()
        //--------------------------------------------------------------------------
        {
        }

        //-----------------------------------------------------------------------
        protected override bool test_connection(IReaderConnection connection)
        //-----------------------------------------------------------------------
        {
            string rx;
            if (!connection.Command("id\r", 500, out rx, 50))
                return false;
            // Any reply containing this unit id is accepted as this reader.
            if (rx.Contains("UNITID(STOCKYV2)"))
                return true;
            return false;
        }

        //--------------------------------------------------------------------------
        public override object CurrentFileID()
        //--------------------------------------------------------------------------
        {
            return null;
        }

        //-----------------------------------------------------------------------------
        private bool ReadSessionAndData()
        //-----------------------------------------------------------------------------
        {
            string rx;
            int count = 0;

            // A failed command and an empty reply both throw after reporting a connection error.
            if (!_connection.Command("SA\r", 500, out rx, 500))
            {
                connection_error();
                throw new Exception("Sending 'SA' command failed");
            }
            if (rx.Length < 1)
            {
                connection_error();
                throw new Exception("No response to SA command");
            }

            // Each carriage-return-terminated line goes to GetFileFromLine in reply order, which
            // session grouping relies on.
            while (rx.Length > 0)
            {
                int eol = rx.IndexOf('\r');
                if (eol < 0) eol = rx.Length;
                GetFileFromLine(rx.Substring(0, eol), count++);
                rx = rx.Substring(eol).Trim();
            }

            return true;
        }

        //-----------------------------------------------------------------------------
        private void GetFileFromLine(string line, int count)
        //-----------------------------------------------------------------------------
        {
            // A session line closes the previous group, which is stored only if it has tags; empty
            // sessions get no ReaderFile. The saved session line becomes the file's ID.
            if (line.Contains("Session "))
            {
                if ((session != null) && (session.Count > 0))
                {
                    session_data.Add(session);
                    session_num = GetSessionIdFromSessionLine(session_line_saved);
                    files.Add(new ReaderFile(session_line_saved,
                                 session_num, null, session.Count, null));
                }
                session = new List<TagRead>();
                session_line_saved = line;
                return;
            }

            // Every line that is not a session line is parsed as a tag of the current session.
            TagRead tag = new TagRead(RFIDTag.FromString(line, true));
            session.Add( tag);
        }

        //-----------------------------------------------------------------------------
        // get the session id from the line
        private int GetSessionIdFromSessionLine(String line)
        //-----------------------------------------------------------------------------
        {
            // The text after "Session " is parsed as a UInt16, so "Session 12" gives 12, while
            // text after the number throws FormatException.
            session_num = 0;
            line.Trim();
            int start = line.IndexOf("Session ");
            session_num = UInt16.Parse(line.Substring(start + 8));
            return session_num;
        }

        //-----------------------------------------------------------------------------
        public override ReaderFile[] GetFileList()
        //-----------------------------------------------------------------------------
        {
           // All download state is reset, so each call reflects only the latest "SA" reply.
           session_data = new List<List<TagRead>>();
           files = new List<ReaderFile>();
           session = new List<TagRead>();
           ReadSessionAndData();
            

            // The last session has no following session line to close it, so it is stored here.
            if ((session != null) && (session.Count > 0))
            {
                session_data.Add(session);
                session_num = GetSessionIdFromSessionLine(session_line_saved);
                files.Add(new ReaderFile(session_line_saved,
                                session_num, null, session.Count, null));
            }

            return files.ToArray();
        }


        //----------------------------------------------------------------------
        public override TagRead[] GetFile(ReaderFile file)
        //----------------------------------------------------------------------
        {
            // GetFile is looked up in the data stored by GetFileList, matched by ID.
            if (session_data == null) 
                throw new Exception("RS320 file data not downloaded");
            // session_data holds each listed file's tags at that file's position in files.
            int position = files.FindIndex(f => f.ID.Equals(file.ID));
            if (position >= 0)
               return session_data[position].ToArray();
            // An ID not found in the last listing gives null.
            return null;
        }

        //-----------------------------------------------------------------------------
        public override bool ClearMemory()
        //-----------------------------------------------------------------------------
        {
            string rx;
            // Success depends only on the command completing; the reply text is not checked.
            if (!_connection.Command("CA\r", 500, out rx, 250))
                return false;
            return true;
        }
    }
}
