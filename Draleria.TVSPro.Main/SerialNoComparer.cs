/*
 * Compares transmitters by RFID serial or by plain serial, depending on CompareByRfid. Equals and
 * GetHashCode read the same flag, so change it only while no hashed collection uses this comparer.
 */
using System.Collections.Generic;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.Main
{
    public class SerialNoComparer : IEqualityComparer<Transmitters>
    {
        public bool CompareByRfid;

        public bool Equals(Transmitters x, Transmitters y)
        {
            // A null on either side, even both, counts as unequal.
            if ((object)x == null || (object)y == null)
            {
                return false;
            }

            return CompareByRfid ? x.SerialNoRfid == y.SerialNoRfid : x.SerialNo == y.SerialNo;
        }

        public int GetHashCode(Transmitters obj)
        {
            return CompareByRfid ? obj.SerialNoRfid.GetHashCode() : obj.SerialNo.GetHashCode();
        }
    }
}
