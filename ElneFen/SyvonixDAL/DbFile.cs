/*
 * Backs up and compacts Access database files through the JRO JetEngine COM object, reporting
 * failure through return values and the static LastException rather than by throwing. DoBackup
 * builds a timestamped name in the backup folder and has CompactDatabase write a compacted copy
 * there. It then zips that copy and deletes the unzipped file once zipping succeeds. Compact
 * compacts in place: the engine writes to a temporary file from GenerateFileName, which then
 * replaces the source. LastException is shared by all calls and holds only the most recent
 * failure.
 */
using System;
using System.IO;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Summary description for DbFile.
	/// </summary>
	public class DbFile
	{
		#region Backup
		public static string DoBackup(string fileName, string backupFolder)
		{
			FileInfo file = new FileInfo(fileName);
			// backupFolder is concatenated as is, so it must end with a directory separator. For
			// example, base.mdb with folder D:\bak\ gives D:\bak\base_ followed by the 14-digit
			// local time and then .mdb.
			string backupFileName = backupFolder;
			backupFileName += file.Name.Replace(file.Extension, string.Empty);
			backupFileName += "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
			backupFileName += file.Extension;
			
			// Returns the zip path on full success, the unzipped backup path if zipping fails, and
			// an empty string if compaction fails, in which case LastException holds the reason.
			if (DbFile.CompactDatabase(fileName, backupFileName)==true)
			{
				// The zip takes the backup's name with its extension swapped for .zip, so it sits
				// beside the compacted copy in the backup folder.
				Zipper zipper = new Zipper(backupFileName.Replace(file.Extension, ".zip"), backupFileName);
				if (zipper.Zip()==true)
				{
					File.Delete(backupFileName);
					return zipper.ZipPath;
				}
				else
				{
					return backupFileName;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// An empty destination tells CompactDatabase to compact in place through a temporary file.
		/// </summary>
		public static bool Compact(string fileName)
		{
			return DbFile.CompactDatabase(fileName, string.Empty);        
		}
		#endregion

		#region CompactDatabase
		/// <summary>
		/// Refuses to run if the source is missing or an .ldb lock file exists beside it. In both
		/// cases it stores a new exception in LastException and returns false.
		/// </summary>
		private static bool CompactDatabase(string sourceFile, string destFile)
		{
			FileInfo file = new FileInfo(sourceFile);
			if (file.Exists==false)
			{
				LastException=new Exception("Cannot find the database file");
				return false;
			}
			// The lock file name comes from swapping the extension, e.g. C:\db\base.mdb gives
			// C:\db\base.ldb.
			string dbLock = file.FullName.Replace(file.Extension, ".ldb");
			if (File.Exists(dbLock)==true)
			{
				LastException=new Exception("The database is lock");
				return false;
			}
			object objJetEngine = null;
			try
			{
				// In-place mode uses a random tmpNNNNN.mdb in the source file's own folder as the
				// engine's target.
				string tmpDestFile=((destFile==string.Empty)? GenerateFileName(file.DirectoryName + Path.DirectorySeparatorChar, ".mdb"):destFile);

				object[] parameters = new object[]{@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sourceFile + ";Jet OLEDB:Engine Type=5",
					@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tmpDestFile + ";Jet OLEDB:Engine Type=5"};

				objJetEngine = new JRO.JetEngine();

				// The JetEngine is called late-bound through reflection, with source and target
				// connection strings passed as the two arguments.
				objJetEngine.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, objJetEngine, parameters);
				// For in-place mode, the original is deleted first so the temporary file can be
				// moved onto its name.
				if (destFile==string.Empty)
				{
					file.Delete();
					File.Move(tmpDestFile, sourceFile);
				}
				return true;
			}
			catch (Exception exception)
			{
				LastException=exception;
				return false;
			}
			finally
			{
				// The COM object is released whether compaction succeeded or threw.
				if (objJetEngine != null && System.Runtime.InteropServices.Marshal.IsComObject(objJetEngine))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(objJetEngine);
				objJetEngine = null;
			}
		}
		#endregion

		#region Temporary
		/// <summary>
		/// Fonction qui retourne un nom de fichier temporaire.
		/// </summary>
		/// <param name="DirectoryPath">Chemin à utilisé pour le nom.</param>
		/// <param name="FileExt">Extension du fichier inclut le '.'.</param>
		/// <returns>Un nom de fichier.</returns>
		public static string GenerateFileName(string DirectoryPath, string FileExt)
		{
			// The mask strips every dot from the extension and then adds one back. For example,
			// "C:\db\" with ".mdb" and random 12345 gives C:\db\tmp12345.mdb.
			string fileMask="{0}tmp{1}."+FileExt.Replace(".", "");

			Random classRandom = new Random();
			// Random.Next excludes its upper bound, so the number is 5000 to 99999. The loop
			// redraws until no file with that name exists.
			int random=classRandom.Next(5000, 100000);
			string filePath=String.Format(fileMask, DirectoryPath, random.ToString());
			while(System.IO.File.Exists(filePath))
			{
				random=classRandom.Next(5000, 100000);
				filePath=String.Format(fileMask, DirectoryPath, random.ToString());
			}
			return filePath;
		}
		#endregion
		#region LastException
		/// <summary>
		/// Only CompactDatabase sets this, and only on failure; a later success leaves the old
		/// exception in place.
		/// </summary>
		public static Exception LastException
		{
			get;
			private set;
		}
		#endregion
	}
}
