/*
 * Copies a text resource embedded in the entry assembly into a file as UTF-8, replacing any file
 * already there. GetXmlFromResource reads the whole resource into a string, and
 * WriteResourceToFile writes that string out.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace Draleria.TVSPro.Lib
{
    public static class RessourceHelper
    {
        public static void WriteResourceToFile(string resourceName, string fileName)
        {
            using (StreamWriter outfile = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                outfile.Write(GetXmlFromResource(resourceName));
                outfile.Flush();
            }
        }

        static string GetXmlFromResource(string resourceName)
        {
            // The resource is looked up in the entry assembly, not in the assembly that holds this
            // class.
            var assembly = Assembly.GetEntryAssembly();
            var stream = assembly.GetManifestResourceStream(resourceName);
            using (var reader = new StreamReader(stream))
            {
                if (reader != null)
                {
                    return reader.ReadToEnd();
                }
            }

            return null;
        }
    }
}
