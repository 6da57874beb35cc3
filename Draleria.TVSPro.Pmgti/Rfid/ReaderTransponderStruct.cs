using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.Rfid
{
    /// <summary>
    /// One transponder slot of a reader as the device keeps it. An all-zero struct is an empty
    /// slot; RelaisA and RelaisB are 1 when the transponder triggers that relay.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ReaderTransponderStruct
    {
        internal int SerialNo;
        internal ushort LostIndex;
        internal byte RelaisA;
        internal byte RelaisB;
    }
}
