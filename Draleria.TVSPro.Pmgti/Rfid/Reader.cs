using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.Rfid
{
    /// <summary>
    /// RFID reader data in the memory module. The fields are the native one-time data in their
    /// order; relays and mappings are read and written by their own calls, so they are kept
    /// beside the object and not in a marshalled field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Reader
    {
        private int speicherModulId;
        private bool locked;
        private uint lastUsedTransponder;

        private static readonly ConditionalWeakTable<Reader, Parts> parts = new ConditionalWeakTable<Reader, Parts>();

        private class Parts
        {
            public Relais A, B;
            public ReaderTransponder[] Mappings;
        }

        private Parts P
        {
            get { return parts.GetOrCreateValue(this); }
        }

        public int SpeicherModulId
        {
            get { return speicherModulId; }
            set { speicherModulId = value; }
        }

        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        /// <summary>
        /// Number of used mapping slots, counted from slot 0.
        /// </summary>
        public uint LastUsedTransponder
        {
            get { return lastUsedTransponder; }
            set { lastUsedTransponder = value; }
        }

        public Relais RelaisA { get { return P.A; } set { P.A = value; } }
        public Relais RelaisB { get { return P.B; } set { P.B = value; } }

        public ReaderTransponder[] Mappings
        {
            get { return P.Mappings; }
            set { P.Mappings = value; }
        }
    }
}
