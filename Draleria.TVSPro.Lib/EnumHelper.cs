/*
 * Turns enum values into display texts. It uses the EnumDescriptionAttribute on the value's field
 * when there is one, and the value's name otherwise. GetDescription does the lookup,
 * GetTitleOrDescription prefers a given title over it, and ToList pairs every value of an enum
 * type with its text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Draleria.TVSPro.Lib
{
    public static class EnumHelper
    {
        /// <summary>
        /// A null or empty title falls back to the value's description.
        /// </summary>
        public static string GetTitleOrDescription(string title, Enum value)
        {
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }

            return GetDescription(value);
        }

        public static string GetDescription(Enum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The field name from ToString is used for the lookup. This only finds a field when
            // the value is exactly one named member; other values are described by their
            // ToString text.
            string description = value.ToString();
            FieldInfo fieldInfo = value.GetType().GetField(description);
            EnumDescriptionAttribute[] attributes = fieldInfo == null ? null :
                (EnumDescriptionAttribute[])fieldInfo.GetCustomAttributes(
                    typeof(EnumDescriptionAttribute), 
                    false);

            if (attributes != null && attributes.Length > 0)
            {
                // Only the first attribute is read, and AllowMultiple is false, so a field has at
                // most one.
                description = attributes[0].Description;
            }

            return description;
        }

        /// <summary>
        /// Each entry is a KeyValuePair of a value and its text, in the order Enum.GetValues
        /// returns. A type that is not an enum makes GetValues throw.
        /// </summary>
        public static IList ToList(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            ArrayList list = new ArrayList();
            Array enumValues = Enum.GetValues(type);

            foreach (Enum value in enumValues)
            {
                list.Add(new
                    KeyValuePair<Enum, string>(value, GetDescription(value)));
            }

            return list;
        }
    }
}
