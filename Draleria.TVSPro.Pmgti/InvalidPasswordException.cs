using System;

namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Thrown for a password that the device cannot take.
	/// </summary>
	public class InvalidPasswordException : Exception
	{
		public InvalidPasswordException(string password)
			: base(string.Format("Invalid password: {0}", password))
		{
		}
	}
}
