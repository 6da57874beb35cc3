/*
 * Holds one native record that maps a receiver's relays to transmitter keys and shows it as typed
 * properties. Every property reads or writes fields of the single struct. Keys 1 to 4 are not
 * stored per key: each key's relay and on/off role is found from the slot in the eight code bytes
 * that holds its number.
 */
using System;
using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.IRP
{
    /// <summary>
    /// One transmitter mapping of a receiver. All members read and write the single native
    /// struct, which is what the block transfers carry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ReceiverTransmitter
    {
        private ReceiverTransmitterStruct data;

        /// <summary>
        /// A to D are the native relay numbers 0 to 3.
        /// </summary>
        public enum Relais
        {
            A = 0,
            B = 1,
            C = 2,
            D = 3,
            NotSet
        }

        public enum OnOff
        {
            On,
            Off
        }

        public class RelaisAndFunction
        {
            public OnOff OnOff { get; set; }
            public Relais Rel { get; set; }
        }

        public ReceiverTransmitterStruct DataAsStruct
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
            // The cast keeps only the low byte, so 300 is stored as 44.
            set { data.LostIndex = (byte)value; }
        }

        public bool IsResyncRequested
        {
            // Only exactly 1 reads as true; any other nonzero byte reads as false.
            get { return data.Resync == 1; }
            set { data.Resync = value ? (byte)1 : (byte)0; }
        }

        public RelaisAndFunction Key1 { get { return GetKey(1); } set { SetKey(1, value); } }
        public RelaisAndFunction Key2 { get { return GetKey(2); } set { SetKey(2, value); } }
        public RelaisAndFunction Key3 { get { return GetKey(3); } set { SetKey(3, value); } }
        public RelaisAndFunction Key4 { get { return GetKey(4); } set { SetKey(4, value); } }

        /// <summary>
        /// The key codes in relay order: on and off key of A, then of B, C and D.
        /// </summary>
        private byte[] Codes
        {
            // Slot index is relay times two plus 0 for the on key or 1 for the off key.
            get { return new[] { data.Tcode1A, data.Tcode2A, data.Tcode1B, data.Tcode2B, data.Tcode1C, data.Tcode2C, data.Tcode1D, data.Tcode2D }; }
            set
            {
                data.Tcode1A = value[0];
                data.Tcode2A = value[1];
                data.Tcode1B = value[2];
                data.Tcode2B = value[3];
                data.Tcode1C = value[4];
                data.Tcode2C = value[5];
                data.Tcode1D = value[6];
                data.Tcode2D = value[7];
            }
        }

        private RelaisAndFunction GetKey(byte key)
        {
            // Only the first matching slot counts. For key 2 found in slot 3, the relay is 3 / 2 =
            // 1 (B) and the role is Off because 3 is odd.
            int i = Array.IndexOf(Codes, key);
            if (i < 0)
                return new RelaisAndFunction { Rel = Relais.NotSet, OnOff = OnOff.Off };
            return new RelaisAndFunction { Rel = (Relais)(i / 2), OnOff = i % 2 == 0 ? OnOff.On : OnOff.Off };
        }

        private void SetKey(byte key, RelaisAndFunction value)
        {
            byte[] codes = Codes;
            // Every slot holding this key is cleared to 0 first, so a key ends up in at most one
            // slot.
            for (int i = 0; i < codes.Length; i++)
                if (codes[i] == key)
                    codes[i] = 0;
            if (value != null && value.Rel != Relais.NotSet)
                codes[((int)value.Rel * 2) + (value.OnOff == OnOff.On ? 0 : 1)] = key;
            // The array is a copy, so the changes reach the struct only through this assignment.
            Codes = codes;
        }
    }
}
