using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.Rfid
{
    /// <summary>
    /// RFID transponder data as the device reads it (RFIDTransponderStruct). The fields fix the
    /// native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class RfidTransponder
    {
        private uint serialNo;
        private int lostIndex;
        private uint originalSerialNo;

        public uint SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        public int LostIndex
        {
            get { return lostIndex; }
            set { lostIndex = value; }
        }

        /// <summary>
        /// The serial number the transponder was made with; 0 until a tag has answered.
        /// </summary>
        public uint OriginalSerialNo
        {
            get { return originalSerialNo; }
        }
    }
}
