using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.Rfid
{
    /// <summary>
    /// One transponder mapping of a reader. All members read and write the single native struct,
    /// which is what the block transfers carry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ReaderTransponder
    {
        private ReaderTransponderStruct data;

        /// <summary>
        /// A and B are the native relay numbers 0 and 1.
        /// </summary>
        public enum Relais
        {
            A = 0,
            B = 1
        }

        public ReaderTransponderStruct DataAsStruct
        {
            get { return data; }
            set { data = value; }
        }

        public int SerialNo
        {
            get { return data.SerialNo; }
            set { data.SerialNo = value; }
        }

        public int LostIndex
        {
            get { return data.LostIndex; }
            set { data.LostIndex = (ushort)value; }
        }

        public bool RelaisA
        {
            get { return data.RelaisA == 1; }
            set { data.RelaisA = value ? (byte)1 : (byte)0; }
        }

        public bool RelaisB
        {
            get { return data.RelaisB == 1; }
            set { data.RelaisB = value ? (byte)1 : (byte)0; }
        }
    }
}
