/*
 * Attribute for an enum or enum field that holds one text each in German, French and English. It
 * returns the text for the language of the current thread's culture.
 */
using System;

namespace Draleria.TVSPro.Lib
{
    [AttributeUsage(
        AttributeTargets.Enum | AttributeTargets.Field, 
        AllowMultiple = false)]
    public sealed class EnumDescriptionAttribute : Attribute
    {
        private readonly string description;
        string de;
        string en;
        string fr;

        /// <summary>
        /// The arguments come in German, French, English order, which differs from the order of the
        /// fields.
        /// </summary>
        public EnumDescriptionAttribute(
            string de,
            string fr,
            string en)
        {
            this.de = de;
            this.en = en;
            this.fr = fr;
        }

        public string Description
        {
            get
            {
                string language = System.Threading.Thread.CurrentThread.
                    CurrentCulture.
                    TwoLetterISOLanguageName;

                switch (language)
                {
                    case "fr":
                        return fr;

                    case "en":
                        return en;
                }

                // Any language other than French or English, German included, gets the German
                // text.
                return de;
            }
        }
    }
}
