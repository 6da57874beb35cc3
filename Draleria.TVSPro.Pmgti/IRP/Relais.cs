/*
 * Holds relay settings as raw fields in marshaling order; properties convert them to an enum mode,
 * a disable flag and a clamped duration.
 */
using System.Runtime.InteropServices;
 
namespace Draleria.TVSPro.Pmgti.IRP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class Relais
    {
        private uint SltRel;
        private byte Ba;
        private byte RSperre;
        private uint RZeit;

        public enum Function
        {
            Impuls = 0x00,
            OnOff = 0x01,
            Toggle = 0x02,
            Timer = 0x03
        }

        public Function Mode
        {
            get { return (Function)Ba; }
            set { Ba = (byte)value; }
        }

        public bool IsDisabled
        {
            // Only a stored 1 reads as disabled.
            get { return RSperre == 1; }
            set { RSperre = value ? (byte)1 : (byte)0; }
        }

        public int Duration
        {
            get { return (int)RZeit; }
            set 
            {
                // Clamps to 0..1000, e.g. 1500 stores 1000 and -5 stores 0, so the uint cast never
                // wraps.
                if( value > 1000 )
                    value = 1000;
                if( value < 0 )
                    value = 0;
                RZeit = (uint)value;
            }
        }
    }
}
