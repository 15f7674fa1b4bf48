/*
 * Specialises HPR for the logger variant with the same commands and transfers. It is chosen when
 * the rut reply contains -Logger instead of -Reader, and it reports tighter upload limits and no
 * session comparison.
 */
using System;
using System.Linq;
using System.Text;

namespace GarlaFen
{
    public class HPRLogger : HPR
    {
        public override string ProtocolName
        {
            get
            {
                return "HPR Logger";
            }
        }

        protected override bool test_connection(IReaderConnection connection)
        {
            string response;

            if (!connection.Command("rut\r", 500, out response, 250))
                return false;
            response = response.Trim();
            // A reply with -Reader fails here but passes HPR's test, which keeps the two types
            // apart.
            return response.StartsWith("HPR") && response.Contains("-Logger");
        }


        public override int UploadUserfieldsMax
        {
            get { return 1; }
        }

        public override int UploadUserfieldsMaxLength
        {
            get { return 30; }
        }

        /// <summary>
        /// Zero leaves callers no room for a filename; the upload always goes out as names.txt.
        /// </summary>
        public override int UploadFilenameMaxLength
        {
            get { return 0; }
        }

        /// <summary>
        /// False makes the inherited CompareSession return false at once, without fetching a
        /// listing.
        /// </summary>
        public override bool CanCompareSessions
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the same names.txt content as HPR.UploadFile: one CRLF-ended line per tag with at
        /// most its first field.
        /// </summary>
        public override object UploadFile(string name, string[] field_names, TagRead[] tags)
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

    }
}
