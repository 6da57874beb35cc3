using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Password of a receiver or reader: four digits, passed to the device as a C string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class Password
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
		public readonly string password;

		/// <exception cref="InvalidPasswordException">unless the text is four digits</exception>
		public Password(string password)
		{
			if (password == null || !Regex.IsMatch(password, "^[0-9]{4}$"))
				throw new InvalidPasswordException(password);
			this.password = password;
		}
	}
}
