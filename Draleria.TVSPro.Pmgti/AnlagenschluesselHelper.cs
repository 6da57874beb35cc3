using System.Globalization;

namespace Draleria.TVSPro.Pmgti
{
	public static class AnlagenschluesselHelper
	{
		/// <summary>
		/// Splits an Anlagenschlüssel of up to 16 hex characters into its low (last 8) and high
		/// (first 8) part. An empty key, as sent when none is used, gives 0 and 0.
		/// </summary>
		public static bool TryConvertHexAnlagenschluesselTo2Ints(string anlagenschluessel, out uint low, out uint high)
		{
			ulong key = 0;
			string s = (anlagenschluessel ?? string.Empty).Trim();
			bool ok = s.Length == 0 || ulong.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out key);
			low = (uint)key;
			high = (uint)(key >> 32);
			return ok;
		}
	}
}
