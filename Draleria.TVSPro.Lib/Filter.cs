using System;
using System.Globalization;

namespace Draleria.TVSPro.Lib
{
    public class Filter
    {
        /// <summary>
        /// could be null!
        /// </summary>
        private string filterText;

        /// <summary>
        /// Prüft, ob kein Filter gesetzt ist ='Filter.Empty
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(filterText); }
        }

        /// <summary>
        /// Prüft ob der aktuelle Filter mit einem Teil des übergebenen Textes
        /// übereinstimmt.
        /// Bei leerem Filter = 'Booking.Filter.Empty' wird immer false zurückgegeben,
        /// allenfalls bei einem leeren übergebenen Text null 
        /// </summary>
        /// <param name="text"></param>
        /// <returns>true: Einer der Filter stimmt überein</returns>
        /// <returns>false: der Filter stimmt nicht überein, oder es ist
        /// kein Filter gesetzt</returns>
        public bool Matches(string text)
        {
            // Before Parse, or after an empty one, nothing matches. The text is lowercased with the
            // current culture, as the filter is.
            return !IsEmpty && text != null && text.ToLower(CultureInfo.CurrentCulture).Contains(filterText);
        }

        /// <summary>
        /// Filtercode String (ME Filter Language) in eine 'Filter' Klasse
        /// umwandeln. 
        /// </summary>
        /// <param name="text"></param>
        public void Parse(string text)
        {
            // Null or empty input becomes "" rather than null. Other input is lowercased with the
            // current culture and trimmed.
            filterText = string.IsNullOrEmpty(text) ? "" : text.ToLower(CultureInfo.CurrentCulture).Trim();
        }

        public string FilterText
        {
            get { return filterText; }
        }
    }
}
