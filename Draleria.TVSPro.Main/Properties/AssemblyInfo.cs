using System.Reflection;

[assembly: AssemblyTitle("Draleria.TVSPro.Main")]
[assembly: AssemblyProduct("Draleria TVS Pro")]
// Shown by DlgAbout and compared with the update feed's Version.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
// log4net reads its configuration from the log4net section of the program's config file.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
