// Stand-in for the HID bootloader dialog (HIDBootLoader.Form1), which needs the reader's USB
// bootloader that this machine lacks. It shows the device ids and the file, asks for the file when
// none is given, reads it, and closes with OK when it could (Cancel otherwise).
using System;
using System.IO;
using System.Windows.Forms;

namespace HIDBootLoader
{
	public class Form1 : Form
	{
		private readonly int vid;
		private readonly int pid;
		private readonly Label info = new Label();

		public string filename;

		public Form1(int vid, int pid, bool autoStart)
		{
			this.vid = vid;
			this.pid = pid;
			Text = "Bootloader";
			info.Dock = DockStyle.Fill;
			Controls.Add(info);
			Shown += (s, e) => program();
		}

		private void program()
		{
			if (string.IsNullOrEmpty(filename))
			{
				using (OpenFileDialog open = new OpenFileDialog())
				{
					if (open.ShowDialog(this) == DialogResult.OK)
						filename = open.FileName;
				}
			}
			info.Text = string.Format("Device {0:X4}:{1:X4}\r\n{2}", vid, pid, filename);
			try
			{
				byte[] image = File.ReadAllBytes(filename);
				info.Text += string.Format("\r\n{0} bytes read", image.Length);
				DialogResult = image.Length > 0 ? DialogResult.OK : DialogResult.Cancel;
			}
			catch (Exception)
			{
				DialogResult = DialogResult.Cancel;
			}
		}
	}
}
