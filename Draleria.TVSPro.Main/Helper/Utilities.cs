using System.Net;
using System.Text;

namespace Draleria.TVSPro.Main.Helper
{
	/// <summary>
	/// Small network helpers.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Returns the text found at the url. User and password are sent only when a user is given.
		/// </summary>
		public static string GetUrlResponse(string url, string user, string password)
		{
			using (WebClient client = new WebClient())
			{
				if (!string.IsNullOrEmpty(user))
					client.Credentials = new NetworkCredential(user, password);
				client.Encoding = Encoding.UTF8;
				return client.DownloadString(url);
			}
		}
	}
}
