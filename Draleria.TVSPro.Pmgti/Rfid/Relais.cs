using System.Runtime.InteropServices;

namespace Draleria.TVSPro.Pmgti.Rfid
{
    /// <summary>
    /// Relay of an RFID reader, in the native layout of IRP.Relais; a reader relay has no mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Relais
    {
        private uint SltRel;
        private byte Ba;
        private byte RSperre;
        private uint RZeit;

        public bool IsDisabled
        {
            get { return RSperre == 1; }
            set { RSperre = value ? (byte)1 : (byte)0; }
        }

        public int Duration
        {
            get { return (int)RZeit; }
            set 
            {
                if( value > 1000 )
                    value = 1000;
                if( value < 0 )
                    value = 0;
                RZeit = (uint)value;
            }
        }
    }
}
