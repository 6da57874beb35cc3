using System;
using System.Globalization;

namespace Draleria.TVSPro.Main.Helper
{
	/// <summary>
	/// Reads a time of day as typed by the user: "14:30", "14.30", "1430" or "14".
	/// </summary>
	public static class NiceTimeConverter
	{
		private static readonly string[] formats = { "H:mm", "H:mm:ss", "H.mm", "HHmm", "Hmm", "%H" };

		/// <summary>
		/// Returns today with the given time; throws ArgumentException when the text is no time.
		/// </summary>
		public static DateTime String2Time(string text)
		{
			DateTime time;
			if (text == null || !DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				throw new ArgumentException("Invalid time: " + text, "text");
			return time;
		}
	}
}
