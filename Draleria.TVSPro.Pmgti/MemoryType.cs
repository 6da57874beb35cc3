using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Kind of memory module in the programming device (PMgtiMemType). The fields fix the native
	/// layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class MemoryType
	{
		private bool rfid;
		private bool radio;
		private bool noModule;
		private bool virtualNumbers;

		public bool Rfid
		{
			get { return rfid; }
		}

		public bool Radio
		{
			get { return radio; }
		}

		public bool NoModule
		{
			get { return noModule; }
		}

		/// <summary>
		/// The module holds virtual serial numbers.
		/// </summary>
		public bool VirtualNumbers
		{
			get { return virtualNumbers; }
		}
	}
}
