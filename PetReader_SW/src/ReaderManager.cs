/*
 * Keeps the list of connected readers and which one is active, and raises the events the interface
 * uses to show connection progress and results. A connection is tested by opening it and trying
 * each known reader protocol on it. The first protocol that answers is added, initialised (clock,
 * configuration, language) and made active. The last good connection is kept so it can be tried
 * again, and a reader's close event removes that reader and makes the newest remaining one active.
 * Events are raised on whatever thread caused them, often a background thread.
 */
using GarlaFen;
using PetReader_SW.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace PetReader_SW
{
    public class StatusEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public StatusEventArgs(string msg) { Message = msg; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public int Total { get; private set; }
        public int Complete { get; private set; }
        /// <summary>
        /// Integer percentage, truncated, so Complete 3 of Total 8 gives 300/8 = 37; Total must not
        /// be zero.
        /// </summary>
        public int Percentage { get { return 100 * Complete / Total; } }
        public ProgressEventArgs(int complete, int total)
        {
            Total = total;
            Complete = complete;
        }
    }

    public class ResultEventArgs : EventArgs
    {
        public bool Successful { get; private set; }
        public ResultEventArgs(bool success) { Successful = success; }
    }

    public sealed class ReaderManager
    {
        #region Singleton Implementation

        /// <summary>
        /// Created once, when the type is first used; the private constructor stops other code from
        /// making a second manager.
        /// </summary>
        private static readonly ReaderManager instance = new ReaderManager();
        public static ReaderManager Instance { get { return instance; } }

        //Singlton Constructor
        private ReaderManager()
        {
            
        }

        #endregion Singleton Implementation

        #region Events

        //EVENT TO WRITE CONNECTION MESSAGES TO LINK TAB
        public event StatusEventHandler ConnectionMessage;
        //EVENTS TO COMMUNICATE CONNECTION RESULTS
        public event ResultEventHandler ConnectionResult;
        public event StatusEventHandler ConnectionError;
        public event EventHandler ActiveDeviceChange;

        #endregion Events

        /// <summary>
        /// Readers found so far, newest last; active_device indexes into this list, and -1 means
        /// none is chosen.
        /// </summary>
        private List<ReaderProtocol> devices = new List<ReaderProtocol>();
        private int active_device = -1;
        private IReaderConnection last_connection;

        /// <summary>
        /// Falls back to the newest reader when the index is out of range, so with readers [A, B]
        /// and active_device -1 it returns B; it returns null only when the list is empty.
        /// </summary>
        public ReaderProtocol ActiveDevice
        {
            get
            {
                if (active_device >= 0 && active_device < devices.Count)
                {
                    return devices[active_device];
                }
                else if (devices.Count > 0)
                {
                    return devices[devices.Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        public int DeviceCount { get { return devices.Count; } }

        /// <summary>
        /// With no argument it drops the active reader: disconnects it, removes it and makes the
        /// last remaining reader active, or -1 when none remain.
        /// </summary>
        public void RemoveDevice(ReaderProtocol device = null)
        {
            if (device == null)
            {
                device = ActiveDevice;
            }
            if (device != null)
            {
                device.Disconnect(false);
                devices.Remove(device);
                change_active(devices.Count - 1);
            }
        }

        /// <summary>
        /// Any index below Count is stored, including -1; larger ones become -1. ActiveDeviceChange
        /// is raised on every call.
        /// </summary>
        private void change_active(int index)
        {
            if (index < devices.Count)
            {
                active_device = index;
            }
            else
            {
                active_device = -1;
            }
            if (ActiveDeviceChange != null)
            {
                ActiveDeviceChange(this, new EventArgs());
            }
        }

        public void ReconnectLastConnection()
        {
            if (last_connection != null)
            {
                TestNewConnectionAsync(last_connection);
            }
        }

        /// <summary>
        /// Returns at once; the outcome arrives only through ConnectionResult. The thread takes the
        /// app's language as its UI culture, so resource messages come out in that language.
        /// </summary>
        public void TestNewConnectionAsync(IReaderConnection connection)
        {
            var t = new Thread(new_connection_thread);
            t.CurrentUICulture = CultureInfo.GetCultureInfo(LangManager.GetLang());
            t.IsBackground = true;
            t.Start(connection);
        }

        private void new_connection_thread(Object o_connection)
        {
            var connection = (IReaderConnection)o_connection;
            bool result = TestNewConnection(connection);
            connection_result(result);
        }

        /// <summary>
        /// Blocks the calling thread while each protocol is tried. The reader is added before
        /// change_active so Count - 1 points at it.
        /// </summary>
        public bool TestNewConnection(IReaderConnection connection)
        {
            // A USB port is tried on the GPR+'s USB link, then on the AFX-100's: on its USB link a
            // reader offers firmware updates.
            if (connection is ReaderOthers)
                return TestNewConnection(new ValbelioGprPlusUSB(connection.Name)) || TestNewConnection(new ValbelioAFX100USB(connection.Name));
            connection_message("Testing " + connection.Name + "... ");
            if (!connection.Open())
            {
                connection_message(Resource_Labels.ConnectionBusy);
                return false;
            }

            var dev = find_device_on_link(connection);

            //Connect to the reader device on that connection
            if (dev == null)
            {
                connection.Close();
                connection_message(Resource_Labels.ConnectionNoReader);
                return false;
            }

            // Only serial links have their name saved, so the setting holds the last serial port
            // where a reader answered.
            if (connection is ReaderSerial)
            {
                Settings.Default.COM_Port = connection.Name;
                Settings.Default.Save();
            }

            devices.Add(dev);
            initialise_device(dev);
            change_active(devices.Count - 1);
            dev.ConnectionClose += Reader_ConnectionClose;
            last_connection = connection;
            return true;
        }

        /// <summary>
        /// Ignored when no reader is active; an error close is reported before the sending reader
        /// is removed.
        /// </summary>
        void Reader_ConnectionClose(object sender, ReaderConnectionChangeEventArgs e)
        {
            if (ActiveDevice != null)
            {
                if(e.Error)
                {
                    connection_error("Connection lost");
                }
                RemoveDevice((ReaderProtocol)sender);
            }
        }

        //-----Raise Event Methods-----
        private void connection_message(string message)
        {
            if (ConnectionMessage != null) ConnectionMessage(this, new StatusEventArgs(message));
        }

        private void connection_result(bool result)
        {
            if (ConnectionResult != null) ConnectionResult(this, new ResultEventArgs(result));
        }

        private void connection_error(string message)
        {
            if (ConnectionError != null) ConnectionError(this, new StatusEventArgs(message));
        }

        /// <summary>
        /// Tries fresh protocol instances in array order and returns the first whose Connect
        /// succeeds, so order decides which is picked; a reader's USB link is tried with that reader
        /// only. The local array hides the devices field.
        /// </summary>
        ReaderProtocol find_device_on_link(IReaderConnection connection)
        {
            var devices = connection is ValbelioGprPlusUSB ? new ReaderProtocol[] { new ValbelioGprPlus() } :
                connection is ValbelioAFX100USB ? new ReaderProtocol[] { new ValbelioAFX100() } :
                new ReaderProtocol[]{ 
                    new ValbelioGprPlus(), 
                    new ValbelioAFX100() 
                };
            foreach (var dev in devices)
            {
                if (dev.Connect(connection)) return dev;
            }
            return null;
        }

        /// <summary>
        /// The clock is set only when the app setting allows it and the reader supports it; a
        /// failed set is reported but the rest still runs. The language is written only when the
        /// reader's differs from the app setting.
        /// </summary>
        void initialise_device(ReaderProtocol device)
        {
            //Sync time of reader
            if (Settings.Default.APP_sync_clock && device is IReaderClock)
            {
                connection_message(Resource_Labels.SettingClock);
                if (!((IReaderClock)device).SetClock(DateTime.Now))
                {
                    connection_message(Resource_Labels.SettingClockFailed);
                }
            }

            //Load Settings and Options
            if (device is IReaderConfig && !(device is ValbelioAFX100))
            {
                connection_message(Resource_Labels.RetrievingConfiguration);
                ((IReaderConfig)device).GetVariables();
            }
            if (device is IReaderLocalizable)
            {
                string lang = ((IReaderLocalizable)device).GetLanguage();
                if (lang != Settings.Default.Language)
                {
                    connection_message(Resource_Labels.SettingLanguage);
                    ((IReaderLocalizable)device).SetLanguage(Settings.Default.Language);
                }
            }
        }
    }
}
