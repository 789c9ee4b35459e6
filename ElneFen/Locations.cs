using System;
using System.IO;

namespace ElneFen
{
	/// <summary>
	/// Return locations of data and settings folder
	/// </summary>
	public static class Locations
	{
		/// <summary>
		/// Returns the fixed path to the settings folder (used for default QList, the _Settings folder with the Additionals settings in it,
		/// the template folder with the souvenir files, the plugin folder, the Tools folder with QToolsUpdater)
		/// </summary>
		/// <returns></returns>
		public static string GetSettingsFolderPath()
		{
			// Resolves to the folder the running executable was loaded from, so it moves with the
			// installation rather than with the current working directory.
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Returns the configurable (depending on the installation folder) path to the OnErrorDisplayExit file
		/// </summary>
		/// <returns></returns>
		public static string GetConfigurableSettingsFolderPath()
		{
			// Machine-wide application data folder shared by all users, with the two subfolders
			// nested below it; the trace file is written here.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("Syvonix", "Lister"));
		}
	}
}
