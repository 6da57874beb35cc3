using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.IRP
{
    /// <summary>
    /// Receiver data in the memory module. The fields are the native one-time data (einmalige
    /// Daten) in their order; relays and mappings are read and written by their own calls, so
    /// they are kept beside the object and not in a marshalled field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class Receiver
    {
        private int speicherModulId;
        private bool locked;
        private uint lastUsedTransmitter;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        private string deviceKey;

        private static readonly ConditionalWeakTable<Receiver, Parts> parts = new ConditionalWeakTable<Receiver, Parts>();

        private class Parts
        {
            public Relais A, B, C, D;
            public ReceiverTransmitter[] Mappings;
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
        /// Anlagenschlüssel: 16 hex characters, empty when the receiver uses none.
        /// </summary>
        public string DeviceKey
        {
            get { return deviceKey; }
            set { deviceKey = value; }
        }

        /// <summary>
        /// Number of used mapping slots, counted from slot 0.
        /// </summary>
        public uint LastUsedTransmitter
        {
            get { return lastUsedTransmitter; }
            set { lastUsedTransmitter = value; }
        }

        public Relais RelaisA { get { return P.A; } set { P.A = value; } }
        public Relais RelaisB { get { return P.B; } set { P.B = value; } }
        public Relais RelaisC { get { return P.C; } set { P.C = value; } }
        public Relais RelaisD { get { return P.D; } set { P.D = value; } }

        public ReceiverTransmitter[] Mappings
        {
            get { return P.Mappings; }
            set { P.Mappings = value; }
        }
    }
}
