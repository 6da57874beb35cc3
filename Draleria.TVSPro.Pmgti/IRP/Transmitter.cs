using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.IRP
{
    /// <summary>
    /// Radio transmitter data as the device reads it (IRPMgtiTransmitterStruct). The fields fix
    /// the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Transmitter
    {
        private uint serialNo;
        private uint lostIndex;
        private uint originalSerialNo;
        private uint batteryStatus;

        public uint SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        public uint LostIndex
        {
            get { return lostIndex; }
            set { lostIndex = value; }
        }

        /// <summary>
        /// The serial number the transmitter was made with.
        /// </summary>
        public uint OriginalSerialNo
        {
            get { return originalSerialNo; }
        }

        /// <summary>
        /// Battery charge in percent (0 to 100).
        /// </summary>
        public uint BatteryStatus
        {
            get { return batteryStatus; }
        }
    }
}
