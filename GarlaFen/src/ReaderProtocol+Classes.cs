/*
 * Manages a reader connection for every reader protocol. Connect keeps the connection only after
 * the subclass's test_connection succeeds, then starts a background ping thread. Every second that
 * thread checks the link, and after more than 10 seconds with no activity it re-tests the reader
 * up to three times. Live recording runs a second background thread that collects received text
 * and raises LiveTag once for each line ending in a carriage return. Failures in either thread go
 * through connection_error into Disconnect, which stops live recording, runs closing_connection,
 * closes the link and raises ConnectionClose.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;

namespace GarlaFen
{
    /// <summary>
    /// Abstract class that all reader protocols implement.
    /// </summary>
    public abstract partial class ReaderProtocol
    {
        /// <summary>
        /// Name of the protocol, e.g:
        /// Valbelio RS/MP/HP
        /// </summary>
        public abstract string ProtocolName { get; }

        /// <summary>
        /// Identification string from the reader.
        /// Can be null if protocol does not support it.
        /// </summary>
        public abstract string DeviceID { get; }

        /// <summary>
        /// Name of device, e.g. RS from Valbelio.
        /// </summary>
        public abstract string DeviceName { get; }

        /// <summary>
        /// Software version of the reader, e.g. 004.
        /// </summary>
        public abstract string SoftwareVersion { get; }


        /// <summary>
        /// Hardware version of the reader, e.g. HW150.
        /// </summary>
        public virtual string HardwareVersion { get { return null; } }


        /// <summary>
        /// Memory level of the reader, e.g. MP3.
        /// </summary>
        public virtual string MemoryLevel { get { return null; } }

        /// <summary>
        /// True if there is any activity output from the reader, false otherwise.
        /// </summary>
        public bool Busy { get { return _connection != null && _connection.IsLocked(); } }


        #region Protocol Functions (mostly abstract)

        /// <summary>
        /// Open the connection for reader protocol usage. Calls abstract function 'test_connection'.
        /// </summary>
        /// <param name="connection">Reader connection object to run protocol on.</param>
        /// <returns>True if connection could be established, false otherwise.</returns>
        public bool Connect(IReaderConnection connection)
        {
            // A failed test leaves the object disconnected, because _connection is kept and the
            // ping thread started only after the subclass confirms the reader answers.
            if (test_connection(connection))
            {
                _connection = connection;
                // On the first Connect ping_thread is still null, so this call returns without
                // effect and start_ping_thread sets the timestamp instead.
                activity();
                // Each successful Connect starts a new ping thread and stores it in ping_thread,
                // replacing any earlier reference.
                start_ping_thread();
                return true;
            }
            _connection = null;
            return false;
        }


        /// <summary>
        /// Test whether the reader can be accessed on this connection.
        /// </summary>
        /// <param name="connection">Reader connection object to run protocol on.</param>
        /// <returns>True if connection could be established, false otherwise.</returns>
        protected abstract bool test_connection(IReaderConnection connection);

        /// <summary>
        /// Close the reader connection.
        /// This will also ensure any threads accessing the reader are closed.
        /// There is no need to call it manually.
        /// </summary>
        /// <param name="error">True if connection is being disconnected due to error.</param>
        public void Disconnect(bool error = false)
        {
            // Live recording is stopped before _connection is cleared, because the listen loop
            // reads _connection on every pass.
            if (LiveRecording)
            {
                StopLiveRecording();
            }

            if (_connection != null)
            {
                // closing_connection runs only while the link is still connected, so a subclass
                // can still talk to the reader there; a link that has already dropped is just
                // released.
                if (_connection.Connected)
                {
                    closing_connection();
                    _connection.Close();
                }

                // Clearing the field makes Busy false and makes the ping thread's next check fail,
                // which ends that thread; a repeated Disconnect then finds null and does nothing,
                // so ConnectionClose is not raised twice.
                _connection = null;

                // Listeners learn from the error flag whether a failure caused the close or it was
                // requested.
                if (ConnectionClose != null)
                    ConnectionClose(this, new ReaderConnectionChangeEventArgs(false, error));
            }
        }

        /// <summary>
        /// Hook that runs just before the link is closed; the base does nothing.
        /// </summary>
        protected virtual void closing_connection()
        {

        }

        /// <summary>
        /// Retrieve the identification number of the file currently being written to by the reader.
        /// 
        /// The type of the return value (object) can be:
        /// ushort file number.
        /// string filename.
        /// </summary>
        public abstract object CurrentFileID();


        /// <summary>
        /// Retrieves a list of data files on the device from the protocol object.
        /// </summary>
        /// <returns>List of files on device.</returns>
        public abstract ReaderFile[] GetFileList();

        /// <summary>
        /// Download a specific file from the device.
        /// </summary>
        /// <param name="file">File number to download from the device.</param>
        /// <returns>Array of RFID tag data from the device.</returns>
        public abstract TagRead[] GetFile(ReaderFile file);

        /// <summary>
        /// Clears all memory of device, including dataloggers.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public abstract bool ClearMemory();

        #endregion

        #region Live Reading

        /// <summary>
        /// Sends an event to all listeners with the specified tag.
        /// </summary>
        /// <param name="tag">Tag read by live recording.</param>
        protected void send_live_tag(string tag)
        {
            // Called from the listen thread, so LiveTag handlers run off the thread that started
            // recording.
            if (LiveTag != null)
            {
                LiveTag(tag);
            }
        }

        /// <summary>
        /// True if live recording is running.
        /// </summary>
        public bool LiveRecording
        {
            get
            {
                // Reads under thread_lock so it sees the same listen_thread reference that
                // StartLiveRecording and StopLiveRecording set.
                lock (thread_lock)
                {
                    return listen_thread != null && listen_thread.IsAlive;
                }
            }
        }

        /// <summary>
        /// Starts the listen_to_port loop in a separate thread.
        /// </summary>
        public void StartLiveRecording()
        {
            lock (thread_lock)
            {
                // A call while a listen thread is running is ignored, so at most one listen loop
                // runs per protocol object.
                if (listen_thread != null && listen_thread.IsAlive)
                    return;

                // The flag is reset before the thread starts so a stop request from an earlier run
                // does not end the new loop at once.
                abort_thread = false;
                listen_thread = new Thread(listen_to_port);
                // A background thread does not keep the process alive on exit.
                listen_thread.IsBackground = true;
                listen_thread.Start();
            }
        }

        /// <summary>
        /// Gracefully closes the live recording thread.
        /// </summary>
        public void StopLiveRecording()
        {
            Thread thread;
            lock (thread_lock)
            {
                // Only the flag is set under the lock; the loop sees it on its next pass, within
                // about 50 ms when idle.
                abort_thread = true;
                thread = listen_thread;
            }
            // Waits at most 2 seconds for the loop to finish, then drops the reference either way.
            if (thread != null)
                thread.Join(2000);
            lock (thread_lock)
            {
                if (listen_thread == thread)
                    listen_thread = null;
            }
        }

        /// <summary>
        /// Infinite loop that polls port.IsOpen every 50ms.
        /// If connection has been lost, it aborts.
        /// Adds all received bytes to a buffer, and if a \r is found
        /// the buffer is trimmed to the first \r and sent to live recording listeners.
        /// </summary>
        protected virtual void listen_to_port()
        {
            // buffer carries partial lines across passes; text after the first \r stays for the
            // next pass.
            string buffer = "";
            Int32 length = 0;

            _connection.ReceivedBytes();

            while(_connection.Connected)
            {
                // Checked under the same lock StopLiveRecording uses to set the flag.
                lock (thread_lock)
                {
                    if (abort_thread)
                        break;
                }

                try
                {
                    // While another operation holds the connection lock, this pass reads nothing,
                    // so bytes meant for that operation are not taken.
                    if (!_connection.IsLocked())
                    {
                        length = _connection.ReceivedLength();
                        if (length > 0)
                        {
                            // Holding the lock while reading makes IsLocked and Busy report true
                            // to other users for that time.
                            using (_connection.LockAccess())
                            {
                                buffer += _connection.ReceivedString(-1);
                                // Received data counts as activity, so the ping thread does not
                                // re-test the link while tags keep arriving.
                                last_activity = DateTime.Now;
                            }
                        }
                        else if (length == -1)
                        {
                            // -1 is an error.
                            throw new Exception();
                        }
                    }
                }
                catch
                {
                    // Any exception, including a length of -1, is treated as a lost link: the
                    // connection is torn down and the loop exits.
                    connection_error();
                    break;
                }

                // One line is sent per pass: with buffer "A\rB\r" this pass sends "A" and keeps
                // "B\r", which goes out on the next pass without a sleep.
                int index = buffer.IndexOf('\r');
                if (index >= 0)
                {
                    // Trim also drops a leading \n left over when lines end in \r\n.
                    send_live_tag(buffer.Substring(0, index).Trim());
                    buffer = buffer.Remove(0, index + 1);
                }
                else
                {
                    // Sleeps only when no complete line is waiting, so lines already queued are
                    // sent back to back.
                    Thread.Sleep(50);
                }
            }
        }

        #endregion

        #region Activity and disconnects

        /// <summary>
        /// Update the last activity timestamp so maintenance thread does not bother the connection.
        /// </summary>
        protected void activity()
        {
            // Returns quietly until a connection has started the ping thread.
            if (ping_thread == null)
                return;

            // The ping thread object is the lock shared with ping_thread_routine, so the timestamp
            // does not change in the middle of a check.
            lock (ping_thread)
            {
                last_activity = DateTime.Now;
            }
        }

        /// <summary>
        /// An error has occurred with the underlying connection, deals with:
        /// - connection to device lost
        /// - send error
        /// - etc.
        /// </summary>
        protected void connection_error()
        {
            // Both background threads end here on failure, raising ConnectionClose with error set
            // if a connection was still held.
            Disconnect(true);
        }

        private void start_ping_thread()
        {
            // Set first, so the first re-test comes no sooner than 10 seconds after connecting.
            last_activity = DateTime.Now;
            ping_thread = new Thread(ping_thread_routine);
            ping_thread.IsBackground = true;
            ping_thread.Start();
        }

        private void ping_thread_routine()
        {
            while (true)
            {
                // The whole check runs under the lock, so activity() waits for a test in progress;
                // the one-second sleep is outside the lock.
                lock (ping_thread)
                {
                    try
                    {
                        // A cleared or dropped connection ends this thread through
                        // connection_error.
                        if(_connection == null || !_connection.Connected)
                            throw new Exception();

                        // If currently in use, then assume not disconnected and update timestamp.
                        if (_connection.IsLocked())
                            last_activity = DateTime.Now;
                        else if (DateTime.Now.Subtract(last_activity).TotalSeconds > 10)
                        {
                            // Receive a string to ensure nothing is in the buffer.
                            _connection.ReceivedString();
                            // Up to three attempts are made, and && stops at the first success:
                            // fail then succeed sends only two tests, while three failures count
                            // as a lost link.
                            if (!test_connection(_connection) && !test_connection(_connection) && !test_connection(_connection))
                            {
                                throw new Exception();
                            }
                            // After a successful test the next one comes no sooner than 10 seconds
                            // later.
                            last_activity = DateTime.Now;
                        }
                    }
                    catch
                    {
                        connection_error();
                        break;
                    }
                }

                Thread.Sleep(1000);
            }
        }
        #endregion

        #region Special Protocol Tasks

        /// <summary>
        /// Array of Tasks that the reader supports.
        /// </summary>
        public virtual Task[] ReaderTasks() { return new Task[] { }; }

        #endregion

        #region Firmware / Updates

        /// <summary>
        /// Returns the reader parts that can be reprogrammed; the base returns an empty array, so a
        /// protocol with nothing to update needs no override.
        /// </summary>
        public virtual IReaderReprogram[] Updateables() { return new IReaderReprogram[] { }; }

        #endregion

        /// <summary>
        /// Base of every task kind; its name and information text are set once by the constructor,
        /// because the setters are protected.
        /// </summary>
        public class Task
        {
            public string Name { get; protected set; }
            public string Information { get; protected set; }
            public Task(string name, string info = "")
            {
                Name = name;
                Information = info;
            }
        }

        /// <summary>
        /// A task for the user to run on the reader.
        /// </summary>
        public class ActionTask : Task
        {
            public CustomTaskDel DoTask { get; protected set; }
            public ActionTask(CustomTaskDel func, string name, string info = "") : base(name, info)
            {
                DoTask = func;
            }
        }

        public delegate void CustomTaskDel();
        public enum CustomTasks { Action, Option }

        /// <summary>
        /// A task that the user can turn on or off.
        /// </summary>
        public class OptionTask : Task
        {
            private bool _value;
            public bool Value
            {
                get { return _value; }
                // Every set calls the change callback, even when the value is the same; the
                // constructor writes _value directly, so creating the option does not call it.
                set { _value = value; if (Change != null) Change(value); }
            }
            private CustomOptionChangeDel Change;

            public OptionTask(CustomOptionChangeDel change, string name, bool initial_value, string info = "") : base(name, info)
            {
                Change = change;
                _value = initial_value;
            }
        }

        public delegate void CustomOptionChangeDel(bool on);

        /// <summary>
        /// A task that is performed once when displayed in the PA, giving the information as the return value.
        /// </summary>
        public class InformationTask : Task
        {
            private InformationTaskDel task;
            public InformationTask(InformationTaskDel get_info, string name, string info = "") : base(name, info)
            {
                task = get_info;
            }
            /// <summary>
            /// Runs the delegate on every call; the result is not cached.
            /// </summary>
            public string GetInformation() { return task.Invoke(); }
        }

        public delegate string InformationTaskDel();

        /// <summary>
        /// Called inside 'GetFile' to send download progress updates.
        /// </summary>
        /// <param name="progress">Worker units done.</param>
        /// <param name="total">Total worker units to be done.</param>
        public delegate void ProgressDel(int progress, int total);
    }
}
