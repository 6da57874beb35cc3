namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Which system devices ProgrammingDevice.Open uses: 0, 1, 2 … picks one, 0xFFFFFFFF checks
	/// all, 0xFF means none is configured.
	/// </summary>
	public class SystemParams
	{
		public uint ProgrammingDevice { get; set; }

		public uint Radio { get; set; }

		public uint Rfid { get; set; }
	}
}
