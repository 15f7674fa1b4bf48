/*
 * Identifies an RS320/RS340 stick reader by looking for "Valbelio Stick Reader" in the reply to
 * "V". DeviceID and SoftwareVersion send "V" again each time and take the '*'-separated fields at
 * indexes 2 and 3. DeviceName sends "n" and reads the two characters after "N-". No current file
 * is tracked.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters;

namespace GarlaFen
{
    public class ValbelioRS320 : ValbelioLegacyProtocol
    {
        public override string ProtocolName
        {
            get { return "Valbelio RS320/RS340"; }
        }

        protected override bool test_connection(IReaderConnection connection)
        {
            string result;

            // The reader must identify itself as "Valbelio Stick Reader" in its reply to "V".
            if (!connection.Command("V\r", 500, out result, 50))
                return false;

            if (result.Contains("Valbelio Stick Reader"))
                return true;

            return false;
        }

        public override object CurrentFileID()
        {
            return null;
        }

        public override string DeviceID
        {
            get
            {
                string result;
                if (!_connection.Command("V\r", 500, out result)) 
                    return null;

                // In a reply shaped a*b*c*d, index 2 gives c for the ID and index 3 gives d for
                // the version.
                if (result.Contains("Valbelio Stick Reader"))
                    return result.Split('*')[2].Trim();

                return null;
            }
        }

        public override string DeviceName
        {
            get
            {
                string result;
                // Unlike "V\r", this command is sent without a trailing carriage return.
                if (!_connection.Command("n", 500, out result))
                    return null;

                result = result.Trim();
                int i = result.IndexOf("N-");
                // A reply containing "N-AB" gives "Valbelio RS320/RS340 (AB)". At least two
                // characters must follow "N-".
                if (i >= 0) return "Valbelio RS320/RS340 (" + result.Substring(i + 2, 2) + ")";

                return null;
            }
        }

        public override string SoftwareVersion
        {
            get
            {
                string result;
                if (!_connection.Command("V\r", 500, out result))
                    return null;

                if (result.Contains("Valbelio Stick Reader"))
                    return result.Split('*')[3].Trim();

                return null;
            }
        }
    }
}
