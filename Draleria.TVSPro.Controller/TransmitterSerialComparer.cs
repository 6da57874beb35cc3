/*
 * Compares transmitters by serial number alone, so hash-based collections and LINQ set operations
 * treat same-serial transmitters as duplicates.
 */
using System.Collections.Generic;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.Controller
{
    public class TransmitterSerialComparer : IEqualityComparer<Transmitters>
    {

        public bool Equals(Transmitters x, Transmitters y)
        {
            // A null on either side never counts as equal, even when both are null.
            if (x == null || y == null)
            {
                return false;
            }
            return x.SerialNo == y.SerialNo;
        }

        public int GetHashCode(Transmitters obj)
        {
            return obj.SerialNo.GetHashCode();
        }
    }
}
