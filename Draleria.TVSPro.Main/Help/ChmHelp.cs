/*
 * Opens the localized CHM help file through WinForms Help, either at its start or at a fixed topic
 * ID using HelpNavigator.TopicId. The public methods each map one fixed topic ID to OpenTopic, and
 * a null parent leaves the help window without an owner control.
 */
namespace Draleria.TVSPro.Main.Help
{
	/// <summary>
	/// Centralized access to Help Topics of our CHM (added 2014/08/09)
	/// </summary>
	public static class ChmHelp
	{
		const string GUIDE_RAPIDE = "1003";
		const string OVERVIEW = "1004";
		const string ADD_TRANSMITTERS = "1099";
		const string SYNC_RECEIVER = "1128";
		
		public static void Open()
		{
			System.Windows.Forms.Help.ShowHelp(null, Resources.I18n.V5HelpFileName);
		}
		
		public static void OpenGuideRapide()
		{
			OpenTopic(GUIDE_RAPIDE);
		}
		
		private static void OpenTopic(string helpId)
		{
			System.Windows.Forms.Help.ShowHelp(null, Resources.I18n.V5HelpFileName,
			                                   System.Windows.Forms.HelpNavigator.TopicId, helpId);
		}
		
		public static void OpenOverview()
		{
			OpenTopic(OVERVIEW);
		}
		
		public static void OpenAddTransmitters()
		{
			OpenTopic(ADD_TRANSMITTERS);
		}
		
		public static void OpenSyncEEProm()
		{
			OpenTopic(SYNC_RECEIVER);
		}
	}
}
