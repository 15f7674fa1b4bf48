/*
 * Drives a reader over an IReaderConnection, identifying it with text commands and moving sessions
 * and files with binary packets that start with a NUL byte followed by letters. GetFileList parses
 * the listing reply into ReaderFile sessions and also fills listed_files, which CompareSession
 * reads. Downloads and uploads are led by the reader. GetFile and upload_file send one request,
 * then loop: they collect bytes under the connection lock and feed each packet to handlers that
 * answer with the next offset. The loop ends when a done flag set by those handlers or a timeout
 * stops it. Downloaded data is parsed as CSV by FromCSVFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Runtime;


namespace GarlaFen
{
	/// <summary>
	/// Transfer state is kept in instance fields, and each transfer resets them when it starts.
	/// </summary>
	public class HPR : ReaderProtocol, IReaderDeleteFile, IFileUpload
	{

		#region Device ID and Name

		/// <summary>
		/// Reads the Device ID from the reader
		/// </summary>
		public override string DeviceID
		{
			// No command is sent; the ID is always empty for this reader type.
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Get the Device Name
		/// </summary>
		public override string DeviceName
		{
			get
			{
				string response;
				// Sends rid and returns an empty string when the command fails.
				if (!_connection.Command("rid\r", 500, out response, 250))
					return string.Empty;
				response = response.Trim();
				// Only the first line of the reply is kept; for example, "name\r\nextra" becomes
				// "name".
				int end = response.IndexOf('\r');
				if (end > 0)
					response = response.Substring(0, end).Trim();
				return response;
			}
		}

		/// <summary>
		/// Reads the Software Version from the reader
		/// </summary>
		public override string SoftwareVersion
		{
			get
			{
				string response;
				if (!_connection.Command("rfv\r", 500, out response, 250))
					return string.Empty;
				return response.Trim();
			}
		}

		/// <summary>
		/// Get the Protocol name
		/// </summary>
		public override string ProtocolName
		{
			get
			{
				return "HPR Reader";
			}
		}

		/// <summary>
		/// Overrideable test whether the reader is part of this protocol family or not
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		protected override bool test_connection(IReaderConnection connection)
		{
			string response;

			// A reply counts only if it starts with HPR and contains -Reader. HPRLogger sends the
			// same command but requires -Logger, so the two classes accept different readers.
			if (!connection.Command("rut\r", 500, out response, 250))
				return false;
			response = response.Trim();
			return response.StartsWith("HPR") && response.Contains("-Reader");
		}

		#endregion

		/// <summary>
		/// The session the reader writes to is its newest one.
		/// </summary>
		public override object CurrentFileID()
		{
			// Each call runs the full listing again, which also refreshes listed_files.
			ReaderFile[] files = GetFileList();
			if (files.Length == 0)
				return null;
			ReaderFile current = files[0];
			// The strict greater-than means that among equal dates the earlier entry wins; for
			// dates 5, 9, 9 the second entry is picked.
			foreach (ReaderFile f in files)
				if (f.CreatedDate > current.CreatedDate)
					current = f;
			return current.ID;
		}

		#region File Listing
		public override ReaderFile[] GetFileList()
		{
			// The listing arrives in this one Command call. Whatever bytes come within its wait
			// form rx, and this method reads no more after that.
			List<byte> rx = new List<byte>();
			List<ReaderFile> files = new List<ReaderFile>();
			// listed_files is cleared first, so afterwards it holds only names from this listing,
			// and it stays empty if the command fails.
			listed_files.Clear();

			if (!_connection.Command(new byte[] { (byte)0, (byte)'f', (byte)'l' }, 1000, rx, 250))
				return files.ToArray();

			int processed;

			// The packet handlers return the number of bytes they used, or -1 when the packet is
			// cut short.
			while (rx.Count > 0)
			{
				// A NUL marks a packet start, so any bytes before it are dropped.
				while (rx.Count > 0 && rx[0] != 0)
					rx.RemoveAt(0);
				if (rx.Count < 3)
					break;
				// Only listing packets ('l') are parsed. For anything else the NUL is dropped so
				// the search moves on.
				if (rx[1] != 'l')
				{
					rx.RemoveAt(0);
					continue;
				}
				switch (rx[2])
				{
					case (byte)'t':
						ReaderFile hpr;
						processed = parse_filelisting_tag(rx, out hpr);
						if (processed > 0)
							files.Add(hpr);
						break;
					case (byte)'f':
						// File entries are not sessions: their names go to listed_files, not to
						// the result.
						processed = parse_filelisting_file(rx);
						break;
					case (byte)'a':
						ReaderFile hprl;
						processed = parse_filelisting_dorlavia_tag(rx, out hprl);
						if (processed > 0)
							files.Add(hprl);
						break;
					default:
						rx.RemoveAt(0);
						continue;
				}
				// An incomplete packet ends parsing because rx cannot grow here; the sessions
				// parsed so far are still returned.
				if (processed > 0)
					rx.RemoveRange(0, processed);
				else if (processed < 0)
					break;
			}

			return files.ToArray();
		}


		/// <summary>
		/// An 'l','t' packet holds the session name from index 3 up to a NUL, then a 40-byte
		/// record. In that record, bytes 8 to 15 are a little-endian millisecond time since the
		/// Unix epoch and bytes 32 to 39 a little-endian tag count. For a two-letter name, the NUL
		/// is at index 5 and the record starts at 6. Time is then read from 14 to 21, count from 38
		/// to 45, and 46 bytes are consumed. The name serves as both ID and display name.
		/// </summary>
		private int parse_filelisting_tag(List<byte> rx, out ReaderFile f)
		{
			f = new ReaderFile();
			// 44 is the shortest possible packet: three header bytes, the NUL of an empty name and
			// the 40-byte record.
			if (rx.Count < 44)
				//full message is incomplete
				return -1;

			int start = 3;

			string tag = "";
			while ((start < rx.Count) && (rx[start] != 0))
				tag += (char)rx[start++];

			// Checked again once the name length is known: counting from the NUL, 41 bytes must be
			// present.
			if (rx.Count - start < 41)
				//full message is incomplete
				return -1;

			start++;

			long time = 0;

			for (int i = start + 15; i >= start + 8; i--)
				time = (time << 8) | rx[i];

			ulong count = 0;
			for (int i = start + 39; i >= start + 32; i--)
				count = (count << 8) | rx[i];

			// time / 1000 is integer division, so the milliseconds are dropped before the seconds
			// are added.
			DateTime d = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time / 1000);

			f = new ReaderFile(tag, tag, d, (int)count);

			return start + 40;

		}

		/// <summary>
		/// An 'l','a' packet holds a 4-byte little-endian size at index 3, a 4-byte little-endian
		/// count at 7, then a name from index 11 up to a NUL. The session gets a null created date.
		/// The returned length is the index of that NUL, so the NUL stays at the front of rx; for
		/// example, a name "AB" at indexes 11 and 12 returns 13.
		/// </summary>
		private int parse_filelisting_dorlavia_tag(List<byte> rx, out ReaderFile f)
		{
			f = new ReaderFile();
			// Fewer than 12 bytes cannot hold the 11-byte header plus even one more byte.
			if (rx.Count < 12)
				//full message is incomplete
				return -1;

			int start = 3;


			uint size = 0;
			for (int i = 0; i < 4; i++)
				size |= ((uint)rx[start++]) << (8 * i);

			uint count = 0;
			for (int i = 0; i < 4; i++)
				count |= ((uint)rx[start++]) << (8 * i);

			string tag = "";
			while ((start < rx.Count) && (rx[start] != 0))
				tag += (char)rx[start++];

			f = new ReaderFile(tag, tag, null, (int)count);

			return start;

		}

		/// <summary>
		/// Packet layout: NUL,'l','f', a 4-byte seconds time, a 4-byte size, then a name ending in
		/// NUL. The name is looked for from index 11 onward and added to listed_files, and the
		/// consumed length is the whole packet, the name length plus 12.
		/// </summary>
		private int parse_filelisting_file(List<byte> rx)
		{
			if (rx.Count < 12)
				//full message is incomplete
				return -1;
			// Searching from index 11 skips the fixed fields, whose bytes may be zero, so the
			// first NUL found ends the name.
			int nameend = rx.IndexOf(0, 11);
			if (nameend < 0)
				return -1;
			nameend -= 11;
			int start = 3;
			uint time = 0;
			// The time at indexes 3 to 6 and the size at 7 to 10 are both little-endian, read from
			// the high byte down.
			for (int i = start + 3; i >= start; i--)
				time = (time << 8) | rx[i];
			DateTime d = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time);
			uint size = 0;
			for (int i = start + 7; i >= start + 4; i--)
				size = (size << 8) | rx[i];
			string name = String.Empty;
			for (int i = 0; i < nameend; i++)
				name += (char)rx[i + 11];
			// Only the name is kept; CompareSession looks file IDs up in this list.
			listed_files.Add(name);

			return 11 + nameend + 1;
		}

		/// <summary>
		/// The names of the files (not sessions) in the reader's last file listing.
		/// </summary>
		List<string> listed_files = new List<string>();

		#endregion

		#region File Download

		// file get variables

		int file_length;
		/// <summary>
		/// Holds the downloaded bytes. packet_file_start creates it only when the announced length
		/// is above zero, and GetFile disposes of it after parsing.
		/// </summary>
		MemoryStream getfile;
		/// <summary>
		/// Set by file_get_continue once the requested offset reaches file_length. GetFile loops
		/// until then or until a timeout.
		/// </summary>
		bool get_file_done;

		/// <summary>
		/// The request is NUL,'f','g','t', then the file ID as one byte per character, then NUL.
		/// Returns null on timeout, an empty array when the reader announces a zero-length file,
		/// and otherwise the tag reads parsed from the received CSV.
		/// </summary>
		public override TagRead[] GetFile(ReaderFile file)
		{
			Stopwatch timeout = new Stopwatch();

			string filename = (string)file.ID;
			List<byte> rx = new List<byte>();

			file_length = 0;
			get_file_done = false;
			getfile = null;

			//set it up
			byte[] tx = new byte[5 + filename.Length];
			tx[0] = 0;
			tx[1] = (byte)'f';
			tx[2] = (byte)'g';
			tx[3] = (byte)'t';

			int i = 0;
			for (; i < filename.Length; i++)
				tx[4 + i] = (byte)filename[i];
			tx[4 + i] = 0;

			_connection.Send(tx);

			timeout.Start();
			// The first wait scales with the session size: 2 ms per tag plus 2 s, so 500 tags give
			// 3000 ms, or 10 s when the count is unknown. After each accepted packet the clock
			// restarts with a 1 s limit.
			int timeoutvalue = (file.Count.HasValue ? 2 * file.Count.Value + 2000 : 10000);

			while (!get_file_done)
			{
				if (timeout.ElapsedMilliseconds >= timeoutvalue)
					break;

				// get serial port data
				using (_connection.LockAccess())
				{
					// If nothing has arrived, wait 50 ms once; if there is still nothing, go back
					// to the timeout check.
					if (_connection.ReceivedLength() < 1)
						System.Threading.Thread.Sleep(50);

					if (_connection.ReceivedLength() < 1)
						continue;
					else
						rx.AddRange(_connection.ReceivedBytes());
				}

				while (rx.Count > 0)
				{
					// Resynchronises on NUL as GetFileList does; only 'f' packets belong to a
					// transfer.
					while ((rx.Count > 0) && (rx[0] != 0))
						rx.RemoveAt(0);
					if (rx.Count < 3)
						break;

					if (rx[1] != 'f')
					{
						rx.RemoveAt(0);
						continue;
					}

					// Unlike GetFileList, a return of 0 drops one byte here, and -1 waits for more
					// data on the next pass, because rx keeps its leftover bytes between passes.
					int processed = file_get_packet(rx);
					if (processed > 0)
					{
						rx.RemoveRange(0, processed);
						timeout.Reset();
						timeout.Start();
						timeoutvalue = 1000;
					}
					else if (processed < 0)
						break;
					else
						rx.RemoveAt(0);
				}
				activity();
			}

			if (get_file_done)
			{
				if (getfile != null)
				{
					// Rewinding is needed because the data packets left the position after the
					// last chunk written.
					getfile.Seek(0, SeekOrigin.Begin);

					TagRead[] tags = FromCSVFile(getfile).ToArray();
					getfile.Dispose();
					getfile = null;
					return tags;
				}
				else
					return new TagRead[0];
			}
			else
				return null;
		}

		/// <summary>
		/// Dispatches on the third and fourth bytes: 'd','s' starts a transfer and 'd','d' carries
		/// data. Any other 'f' packet returns 0 and is skipped one byte at a time.
		/// </summary>
		private int file_get_packet(List<byte> rx)
		{
			if (rx.Count < 3)
				return -1;

			switch (rx[2])
			{
				case (byte)'d':
					if (rx.Count < 4)
						return -1;

					switch (rx[3])
					{
						case (byte)'s':
							return packet_file_start(rx);
						case (byte)'d':
							return packet_file_data(rx);
						default:
							return 0;
					}
				default:
					return 0;
			}
		}

		/// <summary>
		/// In the start packet, bytes 4 to 7 give the file length, little-endian. The reply asks
		/// for offset 0, which for a zero-length file also sets get_file_done at once and leaves
		/// getfile null.
		/// </summary>
		private int packet_file_start(List<byte> rx)
		{
			if (rx.Count < 8)
				return -1;
			file_length = 0;
			for (int i = 7; i >= 4; i--)
				file_length = (file_length << 8) | rx[i];
			if (file_length > 0)
				getfile = new MemoryStream();
			file_get_continue(0);

			send_progress( 0, file_length );

			return 8;
		}

		/// <summary>
		/// In a data packet, bytes 4 to 7 are the little-endian offset, byte 8 the data length,
		/// bytes 9 and 10 a little-endian CRC16 of the data, and the data starts at 11. A chunk
		/// whose CRC does not match is discarded, and the same offset is asked for again. A good
		/// chunk moves the offset on: offset 100 with 50 bytes asks for 150.
		/// </summary>
		private int packet_file_data(List<byte> rx)
		{
			if (rx.Count < 11)
				return -1;
			byte len = rx[8];
			if (rx.Count < 11 + len)
				return -1;
			uint offset = 0;
			for (int i = 7; i >= 4; i--)
				offset = (offset << 8) | rx[i];
			uint rx_crc = (uint)((rx[10] << 8) | rx[9]);
			byte[] buffer = new byte[len];
			Array.Copy(rx.ToArray(), 11, buffer, 0, len);
			CRC16 crc = new CRC16();
			crc.Update( buffer );
			if (crc.Value == rx_crc)
			{
				// Writing at the given offset rather than appending means a repeated chunk
				// overwrites its own bytes.
				getfile.Position = offset;
				getfile.Write(buffer, 0, len);
				offset += len;
			}

			file_get_continue(offset);

			send_progress( (int)offset, file_length );

			return 11 + len;
		}

		/// <summary>
		/// Replies with NUL,'f','d','c' and the offset as four little-endian bytes, asking for data
		/// from that offset. Once the offset reaches file_length the done flag is set, but the
		/// reply is still sent.
		/// </summary>
		private void file_get_continue(uint offset)
		{
			if (offset >= file_length)
				//all done
				get_file_done = true;
			byte[] tx = new byte[8];
			tx[0] = 0;
			tx[1] = (byte)'f';
			tx[2] = (byte)'d';
			tx[3] = (byte)'c';

			for (int i = 0; i < 4; i++)
			{
				tx[4 + i] = (byte)(offset & 0xff);
				offset >>= 8;
			}

			_connection.Send(tx);
		}

		/// <summary>
		/// Parses a binary format: a 40-byte header starting with bytes 1,0, whose bytes 32 to 39
		/// hold a little-endian record count, followed by 34-byte records. The count drops once per
		/// record, so fewer records than the header states throws at the end. More records than
		/// stated also throws, because the unsigned count wraps. A trailing partial record ends the
		/// loop without error.
		/// </summary>
		public static List<TagRead> FromHPRFile(Stream file)
		{            
			List<TagRead> read = new List<TagRead>();
			byte[] header = new byte[40];
            if (file.Read(header, 0, 40) != 40)
                throw new Exception("File too short");
            if (header[0] != 1 || header[1] != 0)
                throw new Exception("Unknown file format");

            ulong count = 0;
            for (int i = 39; i >= 32; i--)
                count = (count << 8) | header[i];

            byte[] buffer = new byte[34];
            while (file.Position < file.Length)
            {
                if (file.Read(buffer, 0, buffer.Length) != buffer.Length)
                    break;
                // Each record must begin with 0xaa, 0xab; any other start throws at once.
                if (buffer[0] != 0xaa || buffer[1] != 0xab)
                    throw new Exception("Invalid tag data");
                
                // The type is 10 bits: byte 4 shifted left by 2 plus the top two bits of byte 5.
                // The id is the low six bits of byte 5 followed by bytes 6 to 9, big-endian. For
                // example, byte 4 = 1 and byte 5 = 0xC5 give type 7 and an id whose top bits are
                // 5.
                int type = (ushort)((buffer[4] << 2) | (buffer[5] >> 6));
                ulong id = (ulong)(buffer[5] & 0x3f);
                for (int i = 6; i < 10; i++)
                    id = (id << 8) | buffer[i];
                // Bytes 18 to 25 are a little-endian millisecond time since the Unix epoch; the
                // division drops the milliseconds.
                ulong time = 0;
                for (int i = 25; i >= 18; i--)
                    time = (time << 8) | buffer[i];
                
                read.Add(new TagRead(new RFIDTag((ushort)type, id, eTagType.eTagType_Unknown, null),
                    new DateTime(1970, 1, 1).AddSeconds(time / 1000), null));
                count--;
            }

            if (count != 0)
                throw new Exception("File data missing");

            return read;
        }

        /// <summary>
        /// The first line is read and thrown away as a header; the lines after it are tag, time,
        /// then any extra fields. Lines with fewer than two columns are skipped, and a time that
        /// DateTime.Parse cannot read throws.
        /// </summary>
        public static List<TagRead> FromCSVFile(Stream file)
        {
			List<TagRead> read = new List<TagRead>();

            StreamReader csv = new StreamReader(file);
            csv.ReadLine();

            while (!csv.EndOfStream)
            {
                string[] split = csv.ReadLine().Split(',');
                if (split.Length < 2)
                    continue;
                RFIDTag tag = RFIDTag.FromString(split[0], true);
                DateTime time = DateTime.Parse(split[1]);

                string[] fields = null;
                if (split.Length > 2)
                {
                    // Columns after the time become the read's fields; with exactly two columns,
                    // fields stays null.
                    fields = new string[split.Length - 2];
                    Array.Copy(split, 2, fields, 0, fields.Length);
                }

                read.Add(new TagRead( tag, time, fields));
            }

			return read;
        }

		#endregion

		/// <summary>
		/// Sends fea, then a bare y. The result depends only on the first command; the reply to y
		/// is not checked.
		/// </summary>
		public override bool ClearMemory()
		{
			string response;
			if (!_connection.Command("fea\r", 500, out response, 500))
				return false;
			_connection.Command("y", 500, out response, 250);
			return true;
		}

        #region File Delete

        /// <summary>
        /// The packet is NUL,'f','r', the name as one byte per character, then NUL. The empty
        /// Command afterwards collects whatever reply comes, and true is returned whatever that
        /// reply holds.
        /// </summary>
        public bool DeleteFile(ReaderFile file)
        {
            string filename = (string)file.ID;
            string response;

            //set it up
            byte[] tx = new byte[4 + filename.Length];
            tx[0] = 0;
            tx[1] = (byte)'f';
            tx[2] = (byte)'r';

            int i = 0;
            for (; i < filename.Length; i++)
                tx[3 + i] = (byte)filename[i];
            tx[3 + i] = 0;

            _connection.Send(tx);
            _connection.Command("", 500, out response, 250);

            return true;
        }

        #endregion


        #region File Upload

        // file send variables
        byte[] send_file;
        /// <summary>
        /// Set by file_put_continue when the reader asks for an offset at or past the end;
        /// upload_file loops until then.
        /// </summary>
        bool send_file_done;

        /// <summary>
        /// These limits are reported to callers; HPRLogger lowers the field count and the filename
        /// length.
        /// </summary>
        public virtual int UploadUserfieldsMax
        {
            get { return 4; }
        }

        public virtual int UploadUserfieldsMaxLength
        {
            get { return 30; }
        }

        public virtual int UploadFilenameMaxLength
        {
            get { return 30; }
        }

        public virtual bool CanCompareSessions
        {
            get { return true; }
        }

        /// <summary>
        /// The reader compares its reads against the uploaded names file itself, so a session can
        /// be compared when the reader's file listing holds that file.
        /// </summary>
        public virtual bool CompareSession(object file_id, CompareAction alert)
        {
            // When CanCompareSessions is false, as in HPRLogger, this returns false without
            // contacting the reader.
            if (!CanCompareSessions)
                return false;
            GetFileList();
            return listed_files.Contains(file_id as string);
        }

        /// <summary>
        /// Builds one CRLF-ended line per tag: the tag text, a comma and its first field, with
        /// nothing after the comma when there are no fields. The text is uploaded as ASCII under
        /// the fixed name names.txt, and that name is the returned object.
        /// </summary>
        public virtual object UploadFile(string name, string[] field_names, TagRead[] tags)
        {
			StringBuilder csv = new StringBuilder();

			for (int i = 0; i < tags.Length; i++)
			{
				csv.Append(tags[i].Tag.ToString());
				csv.Append(",");
				//always assume 1 field
				if (tags[i].Fields.Length > 0)
					csv.Append(tags[i].Fields[0]);
				csv.Append("\r\n");
			}

			return upload_file("names.txt", Encoding.ASCII.GetBytes(csv.ToString()));
		}

		/// <summary>
		/// Deletes any file of the same name first, then sends NUL,'f','p', the ASCII name and a
		/// NUL. After that the reader drives the transfer by asking for offsets, each answered by
		/// file_put_continue. Returns the name once the empty final chunk has been sent, or null if
		/// 5 s pass with no data received.
		/// </summary>
		protected object upload_file( string name, byte[] file )
		{
			Stopwatch timeout = new Stopwatch();

			List<byte> rx = new List<byte>();

			send_file = file;
			send_file_done = false;

			if ( !DeleteFile( new ReaderFile( name, name, null, null ) ) )
				return null;

            byte[] tx = new byte[4 + name.Length];
            tx[0] = 0;
            tx[1] = (byte)'f';
            tx[2] = (byte)'p';

			Array.Copy(Encoding.ASCII.GetBytes(name), 0, tx, 3, name.Length);
			tx[3 + name.Length] = 0; // terminator

			_connection.Send(tx);

			timeout.Start();

			while (!send_file_done)
			{
				if (timeout.ElapsedMilliseconds >= 5000)
					break;

				using (_connection.LockAccess())
				{
					if (_connection.ReceivedLength() < 1)
						System.Threading.Thread.Sleep(50);

					if (_connection.ReceivedLength() < 1)
						continue;
					else
						rx.AddRange(_connection.ReceivedBytes());
				}

				while (rx.Count > 0)
				{
					while ((rx.Count > 0) && (rx[0] != 0))
						rx.RemoveAt(0);
					if (rx.Count < 3)
						break;

					if (rx[1] != 'f')
					{
						rx.RemoveAt(0);
						continue;
					}

					// Same convention as in GetFile: bytes used, 0 to drop one byte, -1 to wait
					// for more.
					int processed = file_send_packet(rx);
					if (processed > 0)
						rx.RemoveRange(0, processed);
					else if (processed == 0)
						rx.RemoveAt(0);
					else
						break;
				}
				// The 5 s timer restarts only after a pass that received data; passes with no data
				// skip this restart, so the limit measures silence.
				timeout.Stop();
				timeout.Reset();
				timeout.Start();

				activity();
			}

			if (!send_file_done)
				return null;

            return name;
        }

        /// <summary>
        /// Only 'd','c' requests are acted on; any other 'f' packet is skipped.
        /// </summary>
        private int file_send_packet(List<byte> rx)
        {
            if (rx.Count < 3)
                return -1;

            switch (rx[2])
            {
                case (byte)'d':
                    if (rx.Count < 4)
                        return -1;

                    switch (rx[3])
                    {
                        case (byte)'c':
                            return packet_file_continue(rx);
                        default:
                            return 0;
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the requested offset from bytes 4 to 7, little-endian, and answers at once with
        /// the chunk found there.
        /// </summary>
        private int packet_file_continue(List<byte> rx)
        {
            if (rx.Count < 8)
                return -1;

            int offset = 0;
            for( int i = 0; i < 4; i++ )
                offset += rx[4 + i] << (i * 8);

			file_put_continue((uint)offset);

            return 8;
        }

        /// <summary>
        /// Sends up to 50 bytes from the offset as NUL,'f','d','d', a length byte, four
        /// little-endian offset bytes, a little-endian CRC16 of the data, then the data. The length
        /// comes before the offset here, the reverse of incoming data packets. A 120-byte file
        /// sends 50, 50 and 20 bytes for offsets 0, 50 and 100; a request for 120 gets an empty
        /// packet and sets send_file_done.
        /// </summary>
        private void file_put_continue(uint offset)
        {
			// In C#, int minus uint is evaluated as long, so an offset past the end gives a
			// negative count, which the check below turns into the empty final packet.
			int len = (int)Math.Min( 50, send_file.Length - offset );

			send_progress( (int)offset, send_file.Length );

			if (len <= 0)
			{
				//all done
				send_file_done = true;
				len = 0;
			}
            byte[] tx = new byte[11 + len];
            Array.Copy(send_file, offset, tx, 11, len);
            CRC16 crc = new CRC16();
			crc.Update( tx, 11, len );
            tx[0] = 0;
            tx[1] = (byte)'f';
            tx[2] = (byte)'d';
            tx[3] = (byte)'d';
            tx[4] = (byte)len;
            for (int i = 5; i < 9; i++)
            {
                tx[i] = (byte)(offset & 0xff);
                offset >>= 8;
            }
            tx[9] = (byte)(crc.Value & 0xff);
            tx[10] = (byte)(crc.Value >> 8);
            _connection.Send(tx);
        }

        #endregion
    }
}
