// Stand-in for JRO.JetEngine (Jet and Replication Objects, Windows COM): CompactDatabase writes
// a compacted copy of the source file to the destination file (SQLite VACUUM INTO), both named
// by the data source of an OLE DB connection string.
using System.Data.Common;
using Stubs;

namespace JRO
{
	public class JetEngine
	{
		public void CompactDatabase(string SourceConnection, string Destconnection)
		{
			using (DbConnection source = new AceConnection())
			{
				source.ConnectionString = SourceConnection;
				source.Open();
				DbCommand command = source.CreateCommand();
				command.CommandText = "VACUUM INTO @destination";
				DbParameter destination = command.CreateParameter();
				destination.ParameterName = "@destination";
				destination.Value = AceConnection.GetDataSource(Destconnection);
				command.Parameters.Add(destination);
				command.ExecuteNonQuery();
			}
		}
	}
}
