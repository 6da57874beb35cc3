// Stand-in for the outside report renderer Siberix.Report, which can't be had here. It renders no
// layout: Publish writes the report markup that Load read, as it is, to the named file, whatever
// the format.
using System.IO;

namespace Siberix.Report
{
	public enum FileFormat
	{
		PDF,
		XPS
	}

	public class DocumentInfo
	{
		public string Title { get; set; }
		public string Author { get; set; }
		public string Creator { get; set; }
		public string Copyright { get; set; }
	}

	public class Report
	{
		private byte[] markup = new byte[0];

		public Report()
		{
			Info = new DocumentInfo();
		}

		public DocumentInfo Info { get; private set; }

		public void Load(Stream stream)
		{
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			markup = buffer.ToArray();
		}

		public void Publish(string fileName, FileFormat format)
		{
			File.WriteAllBytes(fileName, markup);
		}
	}
}
