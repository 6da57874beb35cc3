/*
 * Equality comparers for Transmitters, for use with hash-based collections and LINQ operations
 * such as Distinct. One matches transmitters by ID, the other by SerialNo or SerialNoRfid.
 */
using System.Collections.Generic;
using Draleria.TVSPro.DTO;

namespace Draleria.TVSPro.DataAccess
{
    public class IdComparer : IEqualityComparer<Transmitters>
    {
        public bool Equals(Transmitters x, Transmitters y)
        {
            return x.ID == y.ID;
        }
        
        public int GetHashCode(Transmitters obj)
        {
            return obj.ID.GetHashCode();
        }
    }

    public class SerialNoComparer : IEqualityComparer<Transmitters>
    {
        /// <summary>
        /// Selects which serial field both Equals and GetHashCode read. Set it before the comparer
        /// is used, because changing it partway through makes earlier hash codes disagree with
        /// Equals.
        /// </summary>
        public bool CompareByRfid = false;
        
        public bool Equals(Transmitters x, Transmitters y)
        {
            if (!CompareByRfid)
                return x.SerialNo == y.SerialNo;

            return x.SerialNoRfid == y.SerialNoRfid;
        }

        public int GetHashCode(Transmitters obj)
        {
            if (CompareByRfid)
                return obj.SerialNoRfid.GetHashCode();

            return obj.SerialNo.GetHashCode();
        }
    }   
}
