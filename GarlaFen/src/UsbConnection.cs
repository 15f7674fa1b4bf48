namespace GarlaFen
{
	/// <summary>
	/// The readers' links over their USB virtual serial ports; on these the readers offer firmware
	/// updates.
	/// </summary>
	public class ValbelioRS420USB : ReaderSerial
	{
		public ValbelioRS420USB(string portName)
			: base(portName, 115200)
		{
		}
	}

	public class ValbelioGprPlusUSB : ReaderSerial
	{
		public ValbelioGprPlusUSB(string portName)
			: base(portName, 115200)
		{
		}
	}

	public class ValbelioLprUSB : ReaderSerial
	{
		public ValbelioLprUSB(string portName)
			: base(portName, 115200)
		{
		}
	}

	public class ValbelioAFX100USB : ReaderSerial
	{
		public ValbelioAFX100USB(string portName)
			: base(portName, 115200)
		{
		}
	}
}
