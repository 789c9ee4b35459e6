/*
 * Keeps one shared Query per connection string in a static Hashtable keyed by the upper-cased
 * string, so every GetQuery call for the same database gets the same instance. RemoveCacheQuery
 * disposes and drops an entry. CreateDatabase makes an empty Access file through an ADOX Catalog
 * with the ACE provider, deleting any file already at that path.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.IO;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Summary description for QueryFactory.
	/// </summary>
	public sealed class QueryFactory
	{
		/// <summary>
		/// Keys are upper-cased, so connection strings differing only in letter case, such as "Data
		/// Source=a.mdb" and "data source=A.MDB", share one Query. A null entry under an existing
		/// key is replaced with a new one.
		/// </summary>
		public static Query GetQuery(string ConnectionString)
		{
			if (SArrQueries.ContainsKey(ConnectionString.ToUpper())==false)
				SArrQueries.Add(ConnectionString.ToUpper(), new DefaultQuery(ConnectionString));
			else if (SArrQueries[ConnectionString.ToUpper()]==null)
				SArrQueries[ConnectionString.ToUpper()]=new DefaultQuery(ConnectionString);
			return (Query)(SArrQueries[ConnectionString.ToUpper()]);
		}

		public enum eConnectionType
		{
			OLEDbConnection,
			SqlConnection
		}

		/// <summary>
		/// Uses the same upper-casing as GetQuery. The entry is disposed before removal, and the
		/// garbage collector is then forced to run.
		/// </summary>
		public static void RemoveCacheQuery(string connectionString)
		{
			connectionString=connectionString.ToUpper();
			if (SArrQueries.ContainsKey(connectionString)==true)
			{
				((DefaultQuery)(SArrQueries[connectionString])).Dispose();
				SArrQueries.Remove(connectionString);
				GC.Collect();
			}
		}

		#region Créate Database
		private static readonly Hashtable SArrQueries=new Hashtable();
		[Serializable]
		private class DefaultQuery : Query
		{
			public DefaultQuery(string connectionString)
			{
				this.Init(connectionString);
			}

			#region Database creation routine Membres
			/// <summary>
			/// The serialization constructor restores only the connection string and connection
			/// type, and does not call Init.
			/// </summary>
			protected DefaultQuery(SerializationInfo info, StreamingContext context)
			{
				this.ConnectionString=info.GetString("connectionString");
				m_nConnectionType=(eConnectionType)info.GetInt32("connectionType");
			}
			#endregion
		}

		/// <summary>
		/// Any exception, including one from deleting an existing file, yields false. The COM
		/// catalog is released whether creation succeeded or not.
		/// </summary>
		public static bool CreateDatabase(string filePath)
		{
			ADOX.Catalog objADOX=new ADOX.Catalog();
			string dbPath = String.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", filePath);
			try 
			{
				FileInfo file = new FileInfo(filePath);
				if (file.Exists==true) 
				{
					file.Delete();
				}
				objADOX.Create(dbPath);
			}
			catch
			{
				return false;
			}
			finally
			{
				if (Marshal.IsComObject(objADOX))
					Marshal.ReleaseComObject(objADOX);
			}
			objADOX=null;
			GC.Collect();
			return true;
		}
		#endregion

	}
}
