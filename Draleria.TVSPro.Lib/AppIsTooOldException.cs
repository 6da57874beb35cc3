/*
 * Exception that only passes its message to the base Exception.
 */
using System;

namespace Draleria.TVSPro.Lib
{
    public class AppIsTooOldException : Exception
    {
        public AppIsTooOldException(string s)
            : base(s)
        {
        }
    }
}
