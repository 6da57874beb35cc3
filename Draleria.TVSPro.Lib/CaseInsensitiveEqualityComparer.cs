/*
 * Compares and hashes strings without regard to letter case by lowercasing both sides with a
 * stored culture, which is the current culture unless one is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Draleria.TVSPro.Lib
{
    public class CaseInsensitiveEqualityComparer : IEqualityComparer<string>
    {
        public CultureInfo culture;

        public CaseInsensitiveEqualityComparer()
        {
            culture = CultureInfo.CurrentCulture;
        }

        public CaseInsensitiveEqualityComparer(CultureInfo myCulture)
        {
            culture = myCulture;
        }

        public bool Equals(string x, string y)
        {
            // A null never equals anything, not even another null.
            if (x == null || y == null)
            {
                return false;
            }

            return x.ToLower(culture) == y.ToLower(culture);
        }

        public int GetHashCode(string obj)
        {
            // The hash uses the same lowercased form that Equals compares, so strings that compare
            // equal also hash alike.
            return obj.ToLower(culture).GetHashCode();
        }
    }
}
