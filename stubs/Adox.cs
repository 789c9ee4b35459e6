// Stand-in for ADOX.Catalog (Microsoft ADO Ext. for DDL, Windows COM): Create makes the empty
// database file of the connection string's data source, an empty file being an empty SQLite
// database for the Access engine stand-in (AccessEngine.cs).
using System.IO;

namespace ADOX
{
	public class Catalog
	{
		public object Create(string ConnectString)
		{
			File.Create(Stubs.AceConnection.GetDataSource(ConnectString)).Dispose();
			return null;
		}
	}
}
