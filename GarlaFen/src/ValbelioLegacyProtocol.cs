/*
 * Implements the shared command set of the legacy Valbelio readers on top of ReaderProtocol.
 * GetParam and SetParam send short commands and pick out the value after the echoed 'X-' marker.
 * The 'P' ping reply is parsed into a key-value cache that is reused for up to a minute.
 * Downloading memory takes two steps: GetFileList counts the stored lines with 'l', then streams
 * the 'G' dump byte by byte and splits it into sessions at tags whose CCode and ID are both 0.
 * GetFile then serves one of those sessions by its 1-based id, so it needs a prior GetFileList
 * call.
 */
using System;
using System.Collections.Generic;
using Util;

namespace GarlaFen
{
    /// <summary>
    /// Base protocol for the legacy AFX reader models.
    /// </summary>
    public abstract class ValbelioLegacyProtocol : ReaderProtocol
    {
        /// <summary>
        /// Filled by refresh_ping_values: the line naming the reader is stored under 'id', and
        /// other lines under their own first part.
        /// </summary>
        protected Dictionary<string, string> ping_values = new Dictionary<string, string>();
        /// <summary>
        /// Sessions in download order; position n-1 holds the session reported as file n.
        /// </summary>
        private List<List<TagRead>> session_data;
        private List<ReaderFile> files;
        List<TagRead> session;
        /// <summary>
        /// Total plus free slots, worked out by MemoryLevel; 0 means the capacity is not yet known.
        /// </summary>
        private int memory_capacity;
        /// <summary>
        /// The time of the last successful ping read. MinValue forces the next refresh to query the
        /// reader.
        /// </summary>
        private DateTime last_ping_read = DateTime.MinValue;

        #region Protected functions

        protected bool refresh_ping_values(int expiry_seconds = -1)
        {
            // With the default of -1 this test is never true, so the reader is always asked. With
            // 60, a read made 30 seconds ago is reused.
            if (expiry_seconds > (DateTime.Now.Subtract(last_ping_read).TotalSeconds))
            {
                return true;
            }
            // The cache is cleared before the query, so a failed command leaves it empty and the
            // next call retries.
            last_ping_read = DateTime.MinValue;
            ping_values.Clear();

            string response;
            if (!_connection.Command("P" + "\r", 500, out response, 250))
            {
                return false;
            }

            // Each line is trimmed and stripped of leading '*'. Other lines are split on '-' if
            // they contain one, otherwise on spaces, and only lines with exactly two parts are
            // kept: 'SW-V1.2' gives key 'SW' and value 'V1.2'. Dictionary.Add throws if a key
            // repeats within one reply.
            foreach (string line in response.Split('\r'))
            {
                string s = line.Trim().TrimStart('*');
                if (s.Contains("Valbelio"))
                {
                    ping_values.Add("id", s);
                }
                else
                {
                    string[] variable;
                    if (s.Split('-').Length > 1)
                    {
                        variable = s.Split('-');
                    }
                    else
                    {
                        variable = s.Split(' ');
                    }

                    if (variable.Length == 2)
                    {
                        ping_values.Add(variable[0].Trim(), variable[1].Trim());
                    }
                }
            }
            last_ping_read = DateTime.Now;
            return true;
        }

        protected string cached_ping_value(string key)
        {
            // Uses a 60-second expiry. A failed refresh or a missing key gives an empty string.
            if (!refresh_ping_values(1 * 60))
            {
                return string.Empty;
            }
            if (ping_values.ContainsKey(key))
            {
                return ping_values[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Send "G" command to get all sesion and data info
        /// </summary>
        private bool ReadSessionAndData(int totalLine)
        {
            // The time limit for the first byte after 'G'; later gaps are bounded by 250 ms waits.
            int timelimitMs = 2000;
            string responseLine = "";
            bool dataAvailable = false;
            int progress = 0;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

            if (!_connection.Send("G" + "\r"))
            {
                connection_error();
                throw new Exception("Sending 'G' command failed");
            }

            using (ConnectionLock access = _connection.LockAccess())
            {
                // get response from reader

                sw.Reset();
                sw.Start();
                // Busy-waits for the first byte. The limit is judged by elapsed time alone, and
                // reaching it calls connection_error and throws.
                do { } while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < timelimitMs);
                sw.Stop();
                if (sw.ElapsedMilliseconds > timelimitMs - 1)
                {
                    connection_error();
                    throw new Exception("no response to G command");
                }

                do
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        dataAvailable = true;
                        while (_connection.ReceivedLength() > 0)
                        {
                            //data available
                            char c = (char)_connection.ReadByte();
                            // A carriage return ends a line; line feeds and NUL bytes are dropped,
                            // and empty lines are skipped. Progress advances only for lines that
                            // GetFileFromLine accepts, measured against the count from 'l'.
                            if (c == '\r')
                            {
                                if (responseLine != "")
                                {
                                    if (GetFileFromLine(responseLine))
                                    {
                                        send_progress(++progress, totalLine);
                                    }
                                }
                                responseLine = "";
                            }
                            else if (c != '\n' && c != '\0')
                            {
                                responseLine += c.ToString();
                            }
                            // With fewer than five bytes buffered, the loop waits up to 250 ms for
                            // more, so a slow trickle of data does not end the outer loop early.
                            if (_connection.ReceivedLength() < 5)
                            {
                                sw.Reset();
                                sw.Start();
                                do { } while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < 250);
                                sw.Stop();
                            }
                        }
                    }
                    else
                    {
                        // The outer loop stops once a 250 ms wait after the last data brings
                        // nothing new.
                        if (dataAvailable)
                        {
                            sw.Reset();
                            sw.Start();
                            do { } while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < 250);
                            sw.Stop();
                        }
                        dataAvailable = false;
                    }
                } while (_connection.ReceivedLength() > 0);
            } //~lock
            return true;
        }

        /// <summary>
        /// Parse one line of the "G" response into the current session
        /// </summary>
        private bool GetFileFromLine(string line)
        {
            DateTime? date = null;
            const int MAX_COUNT = 4;
            // setup
            string[] fields = null;
            fields = new string[MAX_COUNT];
            fields.Initialize();

            // Field 0 is the tag text and the rest are extra values. The fields array has four
            // slots, so a line with more than four extra values throws IndexOutOfRangeException.
            List<string> tagInfo = new List<string>(line.Split(','));
            line = tagInfo[0];

            //it is done
            if (line == "G")
            {
                // A line reading 'G' carries no tag and is not counted as progress.
                return false;
            }
            RFIDTag tag = RFIDTag.FromString(line, true);
            if (tag == RFIDTag.Empty)
            {
                return false;
            }
            // A tag with CCode and ID both 0 closes the current session. The session is stored and
            // listed as file 'Session n' with its tag count, then a new session starts. The
            // separator line itself counts as progress.
            if (tag.CCode == 0 && tag.ID == 0)
            {
                session_data.Add(session);
                files.Add(new ReaderFile("Session " + session_data.Count, session_data.Count, null, session.Count));
                session = new List<TagRead>();
            }
            else
            {
                date = tag.Timestamp;
                if (tagInfo.Count > 1)
                {
                    for (int i = 0; i < tagInfo.Count - 1; i++)
                        fields[i] = tagInfo[i + 1];
                }
                TagRead td = new TagRead(tag, date, fields);
                session.Add(td);
            }

            return true;
        }

        /// <summary>
        /// Get the number of tag lines in the reader memory
        /// </summary>
        private int GetTagLineLength()
        {
            string response;
            // Sent without a carriage return, like GetParam's queries. A failed command gives 0
            // after connection_error.
            if (!_connection.Command("l", 500, out response, 250))
            {
                connection_error();
                return 0;
            }

            int totalLine = 0;
            response = response.Trim();
            // Reads exactly four digits after 'L-', so 'L-0367' gives 367. If fewer than four
            // characters follow, Substring throws.
            int startIndex = response.IndexOf("L-");
            if (startIndex >= 0)
            {
                // e.g. L-0000 means 0 line in memory
                totalLine = UInt16.Parse(response.Substring(startIndex + 2, 4));
            }
            return totalLine;
        }
        #endregion

        #region Overriden Read-Only properties
        /// <summary>
        /// Get a file list with id and size.
        /// </summary>
        public override ReaderFile[] GetFileList()
        {
            // read total lines
            int totalLine = GetTagLineLength();
            // An empty memory returns no files and leaves the session data of any earlier download
            // in place.
            if (totalLine <= 0)
            {
                return new ReaderFile[0];
            }
            //Clear all
            files = new List<ReaderFile>();
            session = new List<TagRead>();
            session_data = new List<List<TagRead>>();
            ReadSessionAndData(totalLine);

            // Tags after the last separator form a final session; an empty trailing session is not
            // listed.
            if (session.Count > 0)
            {
                session_data.Add(session);
                files.Add(new ReaderFile("Session " + session_data.Count, session_data.Count, null, session.Count));
            }
            return files.ToArray();
        }

        /// <summary>
        /// Get all tags of passed files.
        /// </summary>
        public override TagRead[] GetFile(ReaderFile file)
        {
            // GetFileList must have downloaded the data first.
            if (session_data == null)
            {
                throw new Exception("AFX-100 file data not downloaded");
            }

            // File ids are 1-based positions in session_data. An id beyond the count gives null,
            // while an id of 0 or below makes the indexer throw.
            if ((int)file.ID <= session_data.Count)
            {
                return session_data[(int)file.ID - 1].ToArray();
            }
            return null;
        }

        /// <summary>
        /// Clears memory.
        /// </summary>
        public override bool ClearMemory()
        {
            string s;
            // Only command failure is checked; the reply text is ignored, so any reply returns
            // true.
            if (!_connection.Command("C" + "\r", 2000, out s, 250))
            {
                throw new Exception("Sending 'C' command failed");
            }
            return true;
        }

        /// <summary>
        /// Get number of total tag in the Reader memory and max capacity in format xxx/yyy
        /// </summary>
        public override string MemoryLevel
        {
            get
            {
                int total = 0;
                int free = 0;
                try
                {
                    total = int.Parse(GetParam("l"));
                    // Free space is queried only while the capacity is unknown, and the capacity
                    // is total plus free: 367 used and 4633 free give '367/5000'. A parse failure
                    // sets both to 0, which leaves the capacity at 0 so the next call asks again.
                    if (memory_capacity == 0)
                    {
                        free = int.Parse(GetParam("f"));
                    }
                }
                catch
                {
                    total = 0;
                    free = 0;
                }

                if (memory_capacity == 0)
                {
                    memory_capacity = total + free;
                }

                return string.Format("{0}/{1}", total, memory_capacity);
            }
        }


        public override string DeviceID
        {
            get { return cached_ping_value("id"); }
        }

        public override string SoftwareVersion
        {
            get
            {
                string Result = cached_ping_value("SW");
                // Keeps the text after the first 'V'. With no 'V', IndexOf returns -1 and the
                // whole value is returned.
                return Result.Substring(Result.IndexOf('V') + 1);
            }
        }

        public override string HardwareVersion
        {
            get
            {
                string Result = cached_ping_value("HW");
                return Result.Substring(Result.IndexOf('V') + 1);
            }
        }

        #region Misc. functions

        /// <summary>
        /// Get a string parameter from reader
        /// </summary>
        /// <returns>String parameter if value is non-empty and parameter exists</returns>
        protected string GetParam(string param)
        {
            string response;
            // The name is sent in lower case without a carriage return.
            if (!_connection.Command(param.ToLower(), 500, out response, 250))
            {
                connection_error();
                return string.Empty;
            }
            response = response.Trim();
            int start = response.IndexOf(param.ToUpper() + "-");
            if (start >= 0)
            {
                // The +2 skips a one-letter name and its dash, and the value runs to the first
                // carriage return: a reply of 'L-0367' gives '0367'.
                return response.Substring(start + 2).Split('\r')[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// Set a string parameter in reader
        /// </summary>
        /// <returns></returns>
        protected string SetParam(string param, string value)
        {
            string response;
            // The name is sent in upper case with the value appended and a carriage return, for
            // example 'D' followed by the date digits.
            if (!_connection.Command(param.ToUpper() + value + "\r", 500, out response, 250))
            {
                connection_error();
                return string.Empty;
            }
            response = response.Trim();
            int start = response.IndexOf(param.ToUpper() + "-");
            if (start >= 0)
            {
                // Returns everything after the 'X-' marker without splitting on line breaks.
                // SetClock compares this echo to what it sent.
                return response.Substring(start + 2);
            }
            return string.Empty;
        }
        #endregion

        #endregion
    }
}
