using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.IRP
{
    /// <summary>
    /// One transmitter slot of a receiver as the device keeps it. An all-zero struct is an empty
    /// slot. For each relay A to D, Tcode1 holds the key (1 to 4) that switches it on and Tcode2
    /// the key that switches it off; 0 means no key.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ReceiverTransmitterStruct
    {
        internal int SerialNo;
        internal byte LostIndex;
        internal byte Resync;
        public byte Tcode1A;
        public byte Tcode2A;
        public byte Tcode1B;
        public byte Tcode2B;
        public byte Tcode1C;
        public byte Tcode2C;
        public byte Tcode1D;
        public byte Tcode2D;
    }
}
