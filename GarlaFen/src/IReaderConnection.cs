using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace GarlaFen
{
	/// <summary>
	/// One link to a reader. Subclasses give the link primitives; opening, closing, sending,
	/// command/reply exchanges and the access lock are the same for every link.
	/// </summary>
	public abstract class IReaderConnection
	{
		private readonly object access = new object();
		private int lock_count = 0;

		public IReaderConnection()
		{
		}

		public abstract bool Connected { get; }
		public abstract string Name { get; }

		protected abstract bool do_connect();
		protected abstract bool do_disconnect();
		protected abstract bool do_send(byte[] tx, int offset, int length);

		/// <summary>
		/// Bytes waiting to be read; -1 when the link failed.
		/// </summary>
		public abstract int ReceivedLength();
		public abstract string ReceivedString(int length = -1);
		public abstract byte[] ReceivedBytes(int length = 0);
		public abstract Byte ReadByte();

		public bool Open()
		{
			using (LockAccess())
				return do_connect();
		}

		public bool Close()
		{
			using (LockAccess())
				return do_disconnect();
		}

		public bool Send(string tx)
		{
			return Send(Encoding.Default.GetBytes(tx));
		}

		public bool Send(byte[] tx)
		{
			using (LockAccess())
				return do_send(tx, 0, tx.Length);
		}

		/// <summary>
		/// Sends cmd and collects the reply: waits up to timeout_ms for its first byte, then reads
		/// until quiet_ms pass with nothing new. True when the command went out, even if no reply
		/// came.
		/// </summary>
		public bool Command(string cmd, int timeout_ms, out string reply, int quiet_ms = 100)
		{
			List<byte> rx = new List<byte>();
			bool sent = Command(Encoding.Default.GetBytes(cmd), timeout_ms, rx, quiet_ms);
			reply = Encoding.Default.GetString(rx.ToArray());
			return sent;
		}

		public bool Command(byte[] tx, int timeout_ms, List<byte> rx, int quiet_ms)
		{
			using (LockAccess())
			{
				if (ReceivedLength() > 0)
					ReceivedBytes();
				if (!do_send(tx, 0, tx.Length))
					return false;

				Stopwatch watch = Stopwatch.StartNew();
				long last = -1;
				while (true)
				{
					int length = ReceivedLength();
					if (length < 0)
						break;
					if (length > 0)
					{
						byte[] data = ReceivedBytes(length);
						if (data != null)
							rx.AddRange(data);
						last = watch.ElapsedMilliseconds;
					}
					else if (last < 0 ? watch.ElapsedMilliseconds >= timeout_ms : watch.ElapsedMilliseconds - last >= quiet_ms)
						break;
					else
						Thread.Sleep(5);
				}
			}
			return true;
		}

		/// <summary>
		/// Holds the link for one user until the returned lock is disposed.
		/// </summary>
		public ConnectionLock LockAccess()
		{
			return new ConnectionLock(this);
		}

		public bool IsLocked()
		{
			return lock_count > 0;
		}

		internal void acquire()
		{
			Monitor.Enter(access);
			Interlocked.Increment(ref lock_count);
		}

		internal void release()
		{
			Interlocked.Decrement(ref lock_count);
			Monitor.Exit(access);
		}
	}

	/// <summary>
	/// Exclusive use of a connection while it is held; Dispose gives it back.
	/// </summary>
	public sealed class ConnectionLock : IDisposable
	{
		private IReaderConnection connection;

		internal ConnectionLock(IReaderConnection owner)
		{
			connection = owner;
			connection.acquire();
		}

		public void Dispose()
		{
			if (connection != null)
				connection.release();
			connection = null;
		}
	}

	public class ReaderConnectionChangeEventArgs : EventArgs
	{
		public ReaderConnectionChangeEventArgs(bool connected, bool error)
		{
			Connected = connected;
			Error = error;
		}

		public bool Connected { get; private set; }
		public bool Error { get; private set; }
	}

	/// <summary>
	/// CRC-16/CCITT-FALSE (polynomial 0x1021, start 0xFFFF), as the HPR file transfer packets carry it.
	/// </summary>
	public class CRC16
	{
		private ushort crc = 0xFFFF;

		public CRC16()
		{
		}

		public ushort Value { get { return crc; } }

		public void Update(byte[] data)
		{
			Update(data, 0, data.Length);
		}

		public void Update(byte[] data, int offset, int length)
		{
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= (ushort)(data[i] << 8);
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
			}
		}
	}

	public enum DeviceType
	{
		Reader
	}

	public enum ResponderType
	{
		Host
	}

	/// <summary>
	/// Describes the device a protocol class talks to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DeviceInfoAttribute : Attribute
	{
		public DeviceInfoAttribute(DeviceType type, string name, string vendor)
		{
			Type = type;
			Name = name;
			Vendor = vendor;
		}

		public DeviceType Type { get; private set; }
		public string Name { get; private set; }
		public string Vendor { get; private set; }
		public string PNP { get; set; }
		public ResponderType RFID { get; set; }
	}
}
