/*
 * Builds and extracts zip archives with SharpZipLib. Paths are collected through the constructors,
 * AddFile or ZipDirectory, and Zip then writes them to ZipPath. Each entry is named by its file
 * name alone, or, when RootDirectory is set, by its path relative to that root. UnZip reads
 * ZipPath back into a folder and skips entries whose resolved path falls outside it. Failures are
 * reported through a false return, LastException, or both.
 */
namespace ElneFen
{
    using System;
	using System.Collections;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;

    public class Zipper : IExceptionable
    {        
		/// <summary>
		/// Holds the last error seen. Nothing ever clears it, so it may come from an earlier call.
		/// </summary>
		private Exception		m_MyLastException;
		private ArrayList		m_arrFilePath = new ArrayList();
		private string		m_strZipFile = string.Empty;
		/// <summary>
		/// When this is not empty, entry names are made relative to it and folders are left out of
		/// the archive.
		/// </summary>
		private string		m_strRootDirectory = string.Empty;

		#region Constructor
		public Zipper()
		{}
		public Zipper(string ZipPath)
		{
			// An empty path leaves the zip path empty, and Zip then returns false.
			if(ZipPath != string.Empty)
				m_strZipFile = ZipPath;
		}
		public Zipper(string ZipPath, string FilePath)
		{
			m_arrFilePath.Add(FilePath);
			m_strZipFile = ZipPath;
		}
		public Zipper(string ZipPath, string[] FilePath)
		{
			m_strZipFile = ZipPath;
			foreach(string path in FilePath)
				m_arrFilePath.Add(path);
		}
		#endregion

		#region Properties
		public string ZipPath
		{
			get{ return m_strZipFile; }
			set{ m_strZipFile = value;}
		}
		public string RootDirectory
		{
			get{ return m_strRootDirectory; }
			set{ m_strRootDirectory = value; }
		}
		#endregion
		
		public void AddFile(string FilePath)
		{
			m_arrFilePath.Add(FilePath);
		}

		public bool Zip()
		{
            if (m_arrFilePath.Count < 1 || m_strZipFile == string.Empty)
                return false;

			// Always delete the previous zip
			if(File.Exists(m_strZipFile))
				File.Delete(m_strZipFile);

			ZipOutputStream s = new ZipOutputStream(File.Create(m_strZipFile));

			// A file that cannot be read ends the zip: the archive is closed all the same and the
			// error is kept in LastException.
			try
			{
				foreach(string path in m_arrFilePath)
				{
					// A null entry, such as a folder or a path that reduces to nothing once the
					// root is removed, is skipped.
					ZipEntry entry = GetNewZipEntry(path);

					// Not a valid zip entry
					if(entry == null)
						continue;

					s.PutNextEntry(entry);

					// When the path is not an existing file, the entry is still added but gets no
					// data.
					if(File.Exists(path))
					{
						// Open the file to compress and write data in the zip file.
						using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
							// The whole file is read into one buffer, so its length must fit in an
							// int.
							int size = (int) fs.Length;
							byte[] data = new byte[size];
							fs.Read(data, 0, size);
							s.Write(data, 0, size);
						}
					}
				}
				s.Finish();
			}
			catch(Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
			finally
			{
				s.Close();
			}
			
			return true;
		}

		public bool ZipDirectory(string Path)
		{
			m_arrFilePath.Clear();
			DirectoryInfo myDir = new DirectoryInfo(Path);
			
			if(myDir.Exists == false)
			{
				m_MyLastException = new Exception("Cannot found the directory");
				return false;
			}

			// The root is the parent folder, so entry names start with the folder's own name;
			// zipping C:\data\logs gives entries such as logs\a.txt.
			m_strRootDirectory = myDir.Parent.FullName + System.IO.Path.DirectorySeparatorChar;

			// Folders are listed too, but in root mode GetNewZipEntry returns null for them, so
			// only files become entries.
			AddDirectoryToZip(Path);
			
			return Zip();
		}

		private void AddDirectoryToZip(string Path)
		{
			m_arrFilePath.Add(Path);
						
			// add all files
			foreach(string file in Directory.GetFiles(Path))
				m_arrFilePath.Add(file);

			// add sub folder
			foreach(string dir in Directory.GetDirectories(Path))
				AddDirectoryToZip(dir);
		}
		private ZipEntry GetNewZipEntry(string Path)
		{
			ZipEntry entry;

			// Remove the root directory
			if(m_strRootDirectory != string.Empty)
			{
				string lEntry = Path.Replace(m_strRootDirectory, string.Empty);
                
				if(lEntry == string.Empty)
					return null;

				// remove the beginning backslash
				while(lEntry.Substring(0, 1) == @"\")
				{
					// Leading backslashes are stripped one at a time, and a name made only of
					// backslashes yields no entry.
					lEntry = lEntry.Substring(1, lEntry.Length-1);
					if(lEntry == string.Empty)
						return null;
				}

				if(lEntry == string.Empty)
					return null;

				if(lEntry.Replace(@"\", string.Empty).Trim() == string.Empty)
					return null;

				entry = new ZipEntry(lEntry);

				// Get only file path, not folders
				if(IsDirectory(Path))
					return null;

				return entry;
			}
			
			// Without a root, an entry is named after the folder or file alone, and any parent
			// path is dropped.
			if(IsDirectory(Path))
				return new ZipEntry(new DirectoryInfo(Path).Name);
			
			FileInfo myFile = new FileInfo(Path);
			
			entry = new ZipEntry(myFile.Name);
			entry.DateTime = myFile.LastWriteTime;
			entry.Size = myFile.Length;

			return entry;
		}
		public bool UnZip(string dirExtract)
		{
			if(m_strZipFile == string.Empty)
			{
				m_MyLastException = new Exception("The path of zip file was not defined");
				return false;
			}

			if(!File.Exists(m_strZipFile))
			{
				m_MyLastException = new Exception(string.Format("The file '{0}' cannot be found", m_strZipFile));
				return false;
			}

			// Reads from a zip file
			using(FileStream fileStreamIn = new FileStream(m_strZipFile, FileMode.Open, FileAccess.Read))
			{
				using(ZipInputStream zipInStream = new ZipInputStream(fileStreamIn))
				{
					ZipEntry entry = zipInStream.GetNextEntry();

					Directory.CreateDirectory(dirExtract);
                    
					while(entry != null)
					{
						// Entry names are appended to dirExtract with no separator, so it needs a
						// trailing one: C:\out\ plus logs\a.txt gives C:\out\logs\a.txt.
						if(!IsInsideFolder(dirExtract, dirExtract + entry.Name))
						{
							// Such an entry is skipped and recorded, and extraction goes on; the
							// method still returns true.
							m_MyLastException = new Exception(string.Format("The entry '{0}' is outside of the extraction folder", entry.Name));
						}
						else if(entry.IsDirectory)
						{
							Directory.CreateDirectory(dirExtract + entry.Name);
						}
						else 
						{
							// Create all the directories
							if(!Directory.Exists(dirExtract + Path.GetDirectoryName(entry.Name)))
								Directory.CreateDirectory(dirExtract + Path.GetDirectoryName(entry.Name));

							// Unzip the file
							using(FileStream fileStreamOut = new FileStream(dirExtract + entry.Name, FileMode.Create, FileAccess.Write))
							{
								int size = 0;
								byte[] buffer = new byte[4096];
								// Data is copied in 4096-byte chunks until Read returns 0 at the
								// end of the entry.
								size = zipInStream.Read(buffer, 0, 4096);
								while (size > 0)
								{
									fileStreamOut.Write(buffer, 0, size);
									size = zipInStream.Read(buffer, 0, 4096);
								}
							}
						}
						try
						{
							// An error while reading the next entry ends the loop, and the error
							// is kept in LastException.
							entry = zipInStream.GetNextEntry();
						}
						catch(Exception ex)
						{
							m_MyLastException = ex;
							entry = null;
						}
					}
				}
			}
			return true;
		}
		private static bool IsInsideFolder(string baseFolder, string target)
		{
			string root = System.IO.Path.GetFullPath(baseFolder);
			string full = System.IO.Path.GetFullPath(target);
			// GetFullPath resolves .. segments, so a name like ..\x lands above the base folder
			// and fails this case-insensitive prefix test.
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		private bool IsDirectory(string Path)
		{
			// A path that does not exist counts as not a directory.
			if(System.IO.File.Exists(Path))
				return false;
			
			return System.IO.Directory.Exists(Path);
		}

		public Exception LastException
		{
			get{ return m_MyLastException;}
		}
   }
}
