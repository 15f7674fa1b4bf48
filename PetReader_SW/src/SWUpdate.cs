/*
 * Checks for, downloads and reports software updates. A base location comes from GetUri, which
 * reads and decodes the first line of eid_update.config beside the application. FindUpdate fetches
 * versions.xml for the named software from that location, falling back to a firmware folder under
 * the startup path if the read fails. It picks the first entry that matches the company through
 * ReadNewVersion and then fetches that entry's release notes. The caller passes the returned
 * FileUri to StartDownload, whose asynchronous WebClient raises Progress and finally
 * DownloadComplete with a renamed temporary file. TimeToCheck and UpdateLastCheckDate work on the
 * shared user settings to limit how often checks run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace PetReader_SW
{
    /// <summary>
    /// Used for decoding versions.xml
    /// </summary>
    class NewVersion
    {
        /// <summary>
        /// Filled from one VERSION element of versions.xml; any field whose element was absent
        /// stays null or false.
        /// </summary>
        public string version;
        public string company;
        public string filename;
        public string releasenotes;
        public string localization;
        /// <summary>
        /// True only when a SWMIN element named a minimum no newer than the running product
        /// version; with no SWMIN it stays false, and FindUpdate then rejects the entry.
        /// </summary>
        public Boolean compatible_sw;
        /// <summary>
        /// Set only when the PN text appears within the updater's hardware string; FindUpdate
        /// checks it only when that string is non-empty.
        /// </summary>
        public Boolean compatible_hw;
        public string min_sw_version;
    }

    /// <summary>
    /// Carries the outcome of StartDownload: on success Filename is the renamed downloaded file and
    /// Error is empty, and on failure Filename is the temporary path and Error holds the exception
    /// message.
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        public DownloadCompleteEventArgs(bool success, string filename, string err)
        {
            Successful = success;
            Filename = filename;
            Error = err;
        }

        public bool Successful { get; private set; }
        public string Filename { get; private set; }
        public string Error { get; private set; }
    }

    public class SoftwareUpdater
    {
        /// <summary>Indicates what kinds of updates are available</summary>
        public struct UpdateInformation
        {
            public string Version { get; set; }
            public string FileUri { get; set; }
            /// <summary>
            /// Holds the release notes text on success, or the message of the last exception when a
            /// step failed.
            /// </summary>
            public string Message { get; set; }
        }

        private string softwarename;
        private string download_uri;
        private string download_filename;
        /// <summary>
        /// Orders version strings; a positive result from Compare(a, b) is read as a being newer
        /// than b.
        /// </summary>
        private IComparer<string> version_compare;
        string current_ver;
        /// <summary>
        /// Empty means the hardware compatibility check is skipped.
        /// </summary>
        string hardware_ver;

        /// <summary>
        /// Update_Always and Update_Never decide at once; otherwise the days since the last check
        /// are compared against 7 for Update_Weekly and 30 for any other value, so a check 10 days
        /// ago returns true when weekly and false when monthly.
        /// </summary>
        public static bool TimeToCheck()
        {
            Update_freq chk = Properties.Settings.Default.Application_Update;
            if (chk == Update_freq.Update_Always)
                return true;
            if (chk == Update_freq.Update_Never)
                return false;
            DateTime date = DateTime.Now;
            DateTime update = Properties.Settings.Default.Updates_LastCheck;
            if (chk ==Update_freq.Update_Weekly)
                return (date.Subtract(update).TotalDays >= 7);
            else
                return (date.Subtract(update).TotalDays >= 30);
        }

        /// <summary>
        /// Only sets the in-memory setting; it is written to disk only when Settings.Default.Save
        /// is called.
        /// </summary>
        public static void UpdateLastCheckDate(DateTime date)
        {
            Properties.Settings.Default.Updates_LastCheck = date;
        }

        /// <summary>
        /// Raised on each progress step of the download started by StartDownload, passing the
        /// WebClient arguments through unchanged.
        /// </summary>
        public event DownloadProgressChangedEventHandler Progress;
        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;

        /// <param name="software_name">The name of the subdirectory to search</param>
        /// <param name="current_version">The current version of the software</param>
        /// <param name="version_rank">IComparer to be used to compare versions</param>
        /// <param name="hardware"> if data is supplied, this will be used to check the hw matches the required hw</param>
        public SoftwareUpdater(string software_name, string current_version, IComparer<string> version_rank, string hardware = "")
        {
            softwarename = software_name;
            current_ver = current_version;
            hardware_ver = hardware;
            version_compare = version_rank;
        }

        /// <summary>
        /// Uploads one comma-separated line (date, serial, software version, old and new firmware
        /// versions, hardware version) as a new text file under Logs/ at the location from GetUri;
        /// any failure is silently ignored.
        /// </summary>
        public static void ReportUpdate(string serial, string sw_version, string old_fw_version, string new_fw_version, string hw_version)
        {
            string url = GetUri(Application.StartupPath);
            try
            {
                // A new GUID per report gives each upload its own file name, so reports do not
                // overwrite each other.
                string fname = url + "Logs/" + Guid.NewGuid() + ".txt";
                // Create a new file     
                WebClient Client = new WebClient();
                Stream st = Client.OpenWrite(fname);
                StreamWriter wr = new StreamWriter(st);

                wr.WriteLine("{0},{1},{2},{3},{4},{5}", DateTime.Now.ToShortDateString(), serial, sw_version, old_fw_version, new_fw_version, hw_version);
                // Closing the writer flushes the line before the upload stream is closed.
                wr.Close();
                st.Close();
            }
            catch (System.Exception)
            {
                //can't do anything
            }
        }
        /// <summary>Finds an update to the software</summary>
        /// <returns>An UpdateInformation structure containing a version number and message</returns>
        public bool FindUpdate(out UpdateInformation update)
        {
            // Returns true only when a compatible entry was found, its release notes were fetched
            // and its version compares newer than current_ver; when it returns false,
            // update.Message may hold the last error.
            Boolean error = false;
            string fwUrl = GetUri(Application.StartupPath);
            NewVersion nv = null;
            update = new UpdateInformation();
            try
            {
                WebClient client = new WebClient();
                // Any failure here, including an empty base location from GetUri, sends control to
                // the local fallback.
                using (Stream xmlStream = client.OpenRead(fwUrl + softwarename + "/versions.xml"))
                    nv = ReadNewVersion(xmlStream);
            }
            catch (System.Exception exc)
            {
                error = true;
                update.Message = exc.Message;
            }

            // The local folder is tried only when the remote read threw; if the remote read
            // succeeded but no entry matched, nv stays null and the method returns false below.
            if (error)
            {
                // then try local
                fwUrl = Application.StartupPath + "/firmware/";
                try
                {
                    WebClient client = new WebClient();
                    using (Stream xmlStream = client.OpenRead(fwUrl + softwarename + "/versions.xml"))
                        nv = ReadNewVersion(xmlStream);

                    // check that there is a newer version
                    if (version_compare.Compare(nv.version, current_ver) <= 0)
                    {
                        nv = null; // no new version
                        return false;
                    }
                }
                catch (System.Exception exc)
                {
                    update.Message = exc.Message;
                    return false;
                }

            }

            if (nv != null)
            {
                update.Version = nv.version;
                // With a hardware string, an entry whose PN did not match is rejected; an entry
                // not marked software-compatible is rejected either way.
                if (((hardware_ver.Length > 0) && (!nv.compatible_hw)) || (!nv.compatible_sw))// don't use the version if hardware doesn't match
                    return false;
                // Files are laid out as base, software name, version, file, so version 2.1.0 with
                // file setup.msi gives a URI ending in software/2.1.0/setup.msi.
                update.FileUri = fwUrl + softwarename + "/" + nv.version + "/" + nv.filename;
                try
                {
                    WebClient client = new WebClient();
                    // Release notes are downloaded as text into Message, and a failure to fetch
                    // them rejects the update.
                    update.Message = client.DownloadString(fwUrl + softwarename + "/" + nv.version + "/" + nv.releasenotes);
                }
                catch (System.Exception exc)
                {
                    update.Message = exc.Message;
                    return false;
                }
            }
            else
                return false;
            // Entries from the remote location reach the newer-version test only here; a result of
            // zero or less means nothing new.
            return (version_compare.Compare(update.Version, current_ver) > 0);
        }

        /// <summary>Starts an asynchornous download</summary>
        public void StartDownload(string uri)
        {
            // Kept so the completion handler can take the file extension from it.
            download_uri = uri;
            // GetTempFileName creates an empty .tmp file, which the download then overwrites.
            download_filename = Path.GetTempFileName();
            WebClient client = new WebClient();
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            // Returns at once; results arrive through the two handlers wired above.
            client.DownloadFileAsync(new Uri(uri), download_filename);
        }

        /// <summary>Processes the file download once complete</summary>
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The temporary name keeps its path, but its extension is swapped for the one at
                // the end of the URI, so tmp1A2B.tmp downloaded from a URI ending in setup.msi
                // becomes tmp1A2B.msi.
                string filename = download_filename.Substring(0, download_filename.LastIndexOf('.'));
                filename += download_uri.Substring(download_uri.LastIndexOf('.'));
                File.Move(download_filename, filename);
                DownloadComplete(this, new DownloadCompleteEventArgs(true, filename, string.Empty));
            }
            else
                DownloadComplete(this, new DownloadCompleteEventArgs(false, download_filename, e.Error.Message));
        }

        /// <summary>Forwards the progress updates to any clients using this class</summary>
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress(this, e);
        }
        
        /// <summary>Checks an XML file for updates on the app and firmware</summary>
        NewVersion ReadNewVersion(Stream stream)
        {
            // Returns the first VERSION element whose COMPANY text is a prefix of the assembly's
            // company name, or is all in any letter case; later elements are not read, and null is
            // returned when none match.
            string product_version="";
            string company="";
            object[] attribs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            AssemblyCompanyAttribute myattrib = (AssemblyCompanyAttribute)attribs[0];
            company = myattrib.Company;

            // Compared against each SWMIN value to set compatible_sw.
            product_version = Application.ProductVersion;  

            XmlTextReader xml = new XmlTextReader(stream);
            // With no resolver, the reader does not resolve external references in the document.
            xml.XmlResolver = null;

            // Parse the file.
            xml.ReadToFollowing("VERSIONS");
            while (xml.Read())
            {
                // ReadToFollowing leaves NodeType as None when no further VERSION element exists,
                // which ends the search.
                xml.ReadToFollowing("VERSION");
                if (xml.NodeType == XmlNodeType.None)
                    break;
                Boolean nextversion=false;
                NewVersion nextversioninfo = new NewVersion();
                // Reads the nodes inside one VERSION element until its end tag is reached.
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.None)
                        break;
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.

                            switch (xml.Name)
                            {
                                case "COMPANY":
                                    // A company mismatch sets nextversion, which abandons this
                                    // element after the switch, and the outer loop moves on to the
                                    // next VERSION.
                                    nextversioninfo.company = xml.ReadElementContentAsString();
                                    if (!(company.StartsWith(nextversioninfo.company)) && !(nextversioninfo.company.ToLower() == "all"))
                                    {
                                        nextversion = true;
                                    }
                                    break;
                                case "REGION":
                                    string region = xml.ReadElementContentAsString();
                                    // Only the value Global is recorded; any other region leaves
                                    // localization null without rejecting the entry.
                                    if (region == "Global")
                                        nextversioninfo.localization = region;
                                    break;
                                case "PN":
                                    string hardware_comp_list = xml.ReadElementContentAsString();
                                    // This is a substring match, so a PN of 1234 matches a
                                    // hardware string such as AB-1234-C.
                                    if ((hardware_ver.Contains(hardware_comp_list)) && (hardware_ver.Length > 0))
                                        nextversioninfo.compatible_hw = true;
                                    break;
                                case "SWMIN":
                                    nextversioninfo.min_sw_version = xml.ReadElementContentAsString();
                                    // compatible_sw becomes false when the minimum is newer than
                                    // the running version, for example SWMIN 2.0.0 against product
                                    // version 1.9.5.
                                    if (IsNewerVersion(product_version, nextversioninfo.min_sw_version, false))                                        
                                        nextversioninfo.compatible_sw = false;
                                    else
                                        nextversioninfo.compatible_sw = true;
                                    break;
                                case "NUMBER":
                                    nextversioninfo.version = xml.ReadElementContentAsString();
                                    break;
                                case "FILE":
                                    nextversioninfo.filename = xml.ReadElementContentAsString();
                                    break;
                                case "DETAILS":
                                    nextversioninfo.releasenotes = xml.ReadElementContentAsString();
                                    break;
                                // Matched but ignored, so any child elements are still visited by
                                // the following reads.
                                case "HW":
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement: // The end of an element.
                            if (xml.Name == "VERSION")
                            {
                                // Reaching the end tag without a company mismatch returns this
                                // entry.
                                return nextversioninfo;
                            }
                            break;
                    }
                    if (nextversion)
                        break;
                }
                nextversioninfo = null;
            }
            return null;
        }

        /// <summary>Checks to see if one version is newer than another</summary>
        /// <param name="currentversion">The version being used, or the new version to check for</param>
        public static bool IsNewerVersion(string currentversion, string newversion, bool firmware)
        {
            string[] ver = currentversion.Split(new char[] { '.' });
            string[] newver = newversion.Split(new char[] { '.' });
            // Firmware versions must both have exactly three parts, otherwise the result is false.
            if ((firmware) && ((newver.Length != 3) || (ver.Length != 3)))
                return false;

            try
            {

                //current version revision
                int newvalue = int.Parse(newver[0]);
                int currentvalue = int.Parse(ver[0]);
                if (newvalue > currentvalue)
                    return true;
                if (newvalue == currentvalue)
                {
                    //current version minor
                    newvalue = int.Parse(newver[1]);
                    currentvalue = int.Parse(ver[1]);
                    if (newvalue > currentvalue)
                        return true;
                    if (newvalue == currentvalue)
                    {
                        //current version build
                        newvalue = int.Parse(newver[2]);
                        currentvalue = int.Parse(ver[2]);
                        if (newvalue > currentvalue)
                            return true;
                        if ((!firmware) && (newver.Length == 4) && (ver.Length==4) && (newvalue == currentvalue))
                        {
                            newvalue = int.Parse(newver[3]);
                            currentvalue = int.Parse(ver[3]);
                            if (newvalue > currentvalue)
                                return true;
                        }
                    }
                }
            }
            catch
            {

            }
            // Equal versions, parse errors and versions with too few parts all end here with
            // false.
            return false;
        }

        /// <summary>
        /// Returns the base location from the first line of eid_update.config in path, or an empty
        /// string when the file is missing, empty or unreadable.
        /// </summary>
        public static string GetUri(string path)
        {
            string fwUrl = String.Empty;
            try
            {
                string url;
                StreamReader inStream = new StreamReader(path + "\\eid_update.config");
                url = inStream.ReadLine();
                inStream.Close();

                // A line starting with ftp is used directly as plain text, and the file is
                // rewritten in encoded form so that later reads go through Decode.
                if (url.StartsWith("ftp")) //old version
                {
                    fwUrl = url;
                    url = Encode(fwUrl); //overwrite the file
                    StreamWriter outStream = new StreamWriter(path + "\\eid_update.config",false);
                    outStream.WriteLine(url);
                    outStream.Close();
                }
                else if (url.Length > 0)
                {
                    // Any other non-empty line is treated as encoded.
                    fwUrl = Decode(url);
                }
            }
            catch (System.Exception)
            {
                //can't do anything
            }
            return fwUrl;
        }

        /// <summary>
        /// Each character code plus 2 is written in decimal, prefixed by its digit count, so A (65)
        /// becomes 67 and is written as 267; a char code plus 2 has at most five digits, so the
        /// count is always a single digit.
        /// </summary>
        static private string Encode(string aValue)
        {
            int LLoop;
            int LOrdChar;
            string LOrd;
            string LLen;
            string Encoded="";

            for (LLoop = 0; LLoop < aValue.Length; LLoop++)
            {
                LOrdChar = aValue[LLoop];
                LOrd = "";
                LOrdChar += 2;
                LOrd = LOrdChar.ToString();
                LLen = LOrd.Length.ToString();
                Encoded = Encoded + LLen + LOrd;
            }

            return Encoded;
        }

        /// <summary>
        /// Decode Char
        /// </summary>
        static public string Decode(string aValue)
        {
            // Reverses Encode by reading a one-digit length and then that many digits, subtracting
            // 2 and appending the resulting character, so 267 yields A; input not in this form
            // throws, and GetUri catches it.
            string Decoded = "";
            int LLen;
            string LOrd;
            int LOrdInt = 0;
            int LDecoded = 0;
            while (aValue.Length > 0)
            {
                LLen = int.Parse(aValue.Substring(0, 1));
                LOrd = aValue.Substring(1, LLen);
                LLen = LLen + 1;
                // Drops the length digit and the code digits just consumed.
                aValue = aValue.Substring(LLen, aValue.Length - LLen);
                LOrdInt = int.Parse(LOrd);
                LOrdInt = LOrdInt - 2;
                LDecoded = LOrdInt;
                char CDecore = (char)LDecoded;
                Decoded = Decoded + CDecore;

            }

            return Decoded;
        }
    }
}
