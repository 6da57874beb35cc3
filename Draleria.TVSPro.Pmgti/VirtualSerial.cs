using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Range of virtual serial numbers on a memory module (Pmgti_VirtualSerial): Count numbers
	/// from VirtualSerialStart on. The fields fix the native layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VirtualSerial
	{
		private uint virtualSerialStart;
		private uint count;

		public uint VirtualSerialStart
		{
			get { return virtualSerialStart; }
		}

		public uint Count
		{
			get { return count; }
		}
	}
}
