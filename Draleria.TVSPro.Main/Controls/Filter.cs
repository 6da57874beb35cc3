/*
 * Holds a search term that is lower-cased and trimmed by Parse, and tests whether text contains
 * it. Matches returns false until Parse has run, because the term is still null.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Draleria.TVSPro.Main.Controls {
    public class Filter {
        private string filterText;

        public bool IsEmpty {
            get {
                return string.IsNullOrEmpty(this.filterText);
            }
        }

        public bool Matches(string text) {
            // Only the tested text is lowered here, since Parse already lowered the term. Contains
            // is case-sensitive, so after Parse(" Abc ") the text "xABCy" matches but would not
            // without both lowerings.
            return this.filterText != null && text != null && text.ToLower(CultureInfo.CurrentCulture).Contains(filterText);
        }

        public string FilterText { get { return filterText; } }

        public void Parse(string text) {
            this.filterText = string.IsNullOrEmpty(text) ? "" : text.ToLower(CultureInfo.CurrentCulture).Trim();
        }
    }
}
