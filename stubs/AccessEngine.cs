// Stand-in for the Access engine (OLE DB provider Microsoft.ACE.OLEDB.12.0), which exists only on
// Windows: a DbProviderFactory over SQLite (Mono.Data.Sqlite). A program registers it under the
// invariant name "Microsoft.ACE.OLEDB.12.0" in its config. It runs the Access SQL that ElneFen
// writes and gives results back as Access does.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs
{
	public sealed class AceProviderFactory : DbProviderFactory
	{
		public static readonly AceProviderFactory Instance = new AceProviderFactory();

		public override DbConnection CreateConnection()
		{
			return new AceConnection();
		}
	}

	/// <summary>
	/// Opens the file of the connection string's data source; a missing file is an error, as
	/// only ADOX makes files.
	/// </summary>
	public sealed class AceConnection : DbConnection
	{
		private readonly SqliteConnection _inner = new SqliteConnection();

		public override string ConnectionString { get; set; }

		public override string Database { get { return string.Empty; } }

		public override string DataSource { get { return GetDataSource(ConnectionString); } }

		public override string ServerVersion { get { return _inner.ServerVersion; } }

		public override ConnectionState State { get { return _inner.State; } }

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public override void Open()
		{
			if (File.Exists(DataSource) == false)
				throw new FileNotFoundException("Cannot find the database file", DataSource);
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = DataSource;
			_inner.ConnectionString = builder.ToString();
			_inner.Open();
		}

		public override void Close()
		{
			_inner.Close();
		}

		public override DataTable GetSchema(string collectionName)
		{
			return _inner.GetSchema(collectionName);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return _inner.BeginTransaction();
		}

		protected override DbCommand CreateDbCommand()
		{
			return new AceCommand(_inner.CreateCommand());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_inner.Dispose();
			base.Dispose(disposing);
		}

		public static string GetDataSource(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			return builder.ContainsKey("Data Source") ? builder["Data Source"].ToString() : string.Empty;
		}
	}

	/// <summary>
	/// Holds Access SQL and runs it turned into SQLite.
	/// </summary>
	public sealed class AceCommand : DbCommand
	{
		private readonly SqliteCommand _inner;

		internal AceCommand(SqliteCommand inner)
		{
			_inner = inner;
		}

		public override string CommandText { get; set; }

		public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }

		public override CommandType CommandType { get { return CommandType.Text; } set { } }

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		protected override DbConnection DbConnection { get; set; }

		protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

		protected override DbTransaction DbTransaction
		{
			get { return _inner.Transaction; }
			set { _inner.Transaction = (SqliteTransaction)value; }
		}

		public override void Cancel()
		{
			_inner.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return _inner.CreateParameter();
		}

		public override int ExecuteNonQuery()
		{
			_inner.CommandText = ToSqlite(CommandText);
			return _inner.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			_inner.CommandText = ToSqlite(CommandText);
			return _inner.ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			_inner.CommandText = ToSqlite(CommandText);
			return new AceDataReader(_inner.ExecuteReader(behavior));
		}

		/// <summary>
		/// Turns into SQLite what SQLite lacks of the Access SQL written by ElneFen.
		/// </summary>
		public static string ToSqlite(string sql)
		{
			const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			// A column typed AUTOINCREMENT is the table's numbered key.
			if (Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE", options))
				sql = Regex.Replace(sql, @"\bAUTOINCREMENT\b", "INTEGER PRIMARY KEY AUTOINCREMENT", options);
			// Index names belong to their table in Access, to the whole file in SQLite.
			sql = Regex.Replace(sql, @"^\s*CREATE\s+(UNIQUE\s+)?INDEX\s+\[?(\w+)\]?\s+ON\s+\[?(\w+)\]?", "CREATE $1INDEX [$3_$2] ON [$3]", options);
			// UPDATE a INNER JOIN b ON c SET a.x = [b]![y]  ->  UPDATE a SET x = [b].[y] FROM b WHERE c
			Match join = Regex.Match(sql, @"^\s*UPDATE\s+(\S+)\s+INNER\s+JOIN\s+(\S+)\s+ON\s+(.+?)\s+SET\s+(.+?);?\s*$", options);
			if (join.Success)
			{
				string set = Regex.Replace(join.Groups[4].Value, @"(^|,)\s*[\w\[\]]+\.", "$1 ");
				sql = string.Format("UPDATE {0} SET {1} FROM {2} WHERE {3}", join.Groups[1].Value, set, join.Groups[2].Value, join.Groups[3].Value);
			}
			sql = sql.Replace("]![", "].[");
			// {guid} literals are text in SQLite.
			return Regex.Replace(sql, @"\{([0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12})\}", "'$1'", options);
		}
	}
}
