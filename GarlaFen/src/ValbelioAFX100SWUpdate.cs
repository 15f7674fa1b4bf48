using System.Collections.Generic;
using HIDBootLoader;
using System.Windows.Forms;
using Util;
using System.Management;

namespace GarlaFen
{
    public class ValbelioAFX100SWUpdate : IReaderReprogram
    {
        // USB VID/PID & Serial Number
        private const int VID = 0x04D8;                          // VID number (USB Vendor ID). Must match your product info from your USB INF file when building any binary firmwares
        /// <summary>
        /// The bootloader is located by this VID/PID pair, so both must match the device after it
        /// enters boot mode.
        /// </summary>
        private const int PID = 0xFBCA;                                  // PID number (USB Product ID). Must match your product info from your USB INF file when building any binary firmwares.
        private ValbelioAFX100 reader;

        #region Overriden Read-Only properties
        public override string Name { get { return "Firmware"; } }
        public override string FolderName { get { return "AFX-100"; } }
        #endregion

        public ValbelioAFX100SWUpdate(ValbelioAFX100 unit)
        {
            reader = unit;
        }

        #region Overriden Functions

        public override string GetCurrentVersion()
        {
            return reader.SoftwareVersion;
        }

        public override IComparer<string> VersionComparer()
        {
            return new VersionStringCompare();
        }

        public override bool StartReprogram(string filename)
        {
            // disconnect AFX100 reader
            if (reader != null)
            {
                // The reader is disconnected first so the USB device is free for the bootloader
                // dialog.
                reader.Disconnect();
            }
            Form1 proto = new Form1(VID, PID, true);
            proto.filename = filename;
            DialogResult result = proto.ShowDialog();
            proto.Dispose();
            // Success means the dialog closed with OK.
            return result == DialogResult.OK;
        }
        #endregion

        #region Static Functions

        /// <summary>
        /// Force Software Update
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool ForceReprogram(string filename)
        {
            // Skips disconnecting any reader, for use when the device is already in bootloader
            // mode.
            Form1 proto = new Form1(VID, PID, true);
            proto.filename = filename;
            DialogResult result = proto.ShowDialog();
            proto.Dispose();
            return result == DialogResult.OK;
        }

        /// <summary>
        /// Check if Bootloader is up and running (ready to upload new firmware).
        /// </summary>
        /// <returns></returns>
        public static bool ReadyToReprogram()
        {
            USBClass.DeviceProperties HIDDevice = new USBClass.DeviceProperties();

            // True when a HID-class USB device with this VID/PID is present.
            return USBClass.GetUSBDevice(VID, PID, ref HIDDevice, false, "HIDClass");
        }
        #endregion
    }
}
