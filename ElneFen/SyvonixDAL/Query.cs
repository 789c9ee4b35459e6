using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Reads and writes one database through its connection string: OLE DB when the string names
	/// a Provider, SQL Server otherwise. Every call clears LastException first and keeps its
	/// error there instead of throwing.
	/// </summary>
	public abstract class Query : IExceptionable, IDisposable
	{
		private DbConnection _connection;
		protected QueryFactory.eConnectionType m_nConnectionType;

		public string ConnectionString
		{
			get;
			protected set;
		}

		public Exception LastException
		{
			get;
			private set;
		}

		/// <summary>
		/// Opens the connection; a failure is kept in LastException.
		/// </summary>
		protected void Init(string connectionString)
		{
			ConnectionString = connectionString;
			try
			{
				m_nConnectionType = GetConnectionBuilder().ContainsKey("Provider") ? QueryFactory.eConnectionType.OLEDbConnection : QueryFactory.eConnectionType.SqlConnection;
				Open();
			}
			catch (Exception ex)
			{
				LastException = ex;
			}
		}

		private DbConnectionStringBuilder GetConnectionBuilder()
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = ConnectionString;
			return builder;
		}

		/// <summary>
		/// An OLE DB provider that the program's config registers under its own name is used in
		/// place of System.Data.OleDb.
		/// </summary>
		private string GetProviderName()
		{
			if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				return "System.Data.SqlClient";
			string provider = GetConnectionBuilder()["Provider"].ToString();
			foreach (DataRow row in DbProviderFactories.GetFactoryClasses().Rows)
			{
				if (string.Equals(row["InvariantName"].ToString(), provider, StringComparison.OrdinalIgnoreCase))
					return provider;
			}
			return "System.Data.OleDb";
		}

		private DbConnection Open()
		{
			if (_connection == null)
			{
				DbConnection connection = DbProviderFactories.GetFactory(GetProviderName()).CreateConnection();
				connection.ConnectionString = ConnectionString;
				_connection = connection;
			}
			if (_connection.State != ConnectionState.Open)
				_connection.Open();
			return _connection;
		}

		private DbCommand CreateCommand(string queryText)
		{
			DbCommand command = Open().CreateCommand();
			command.CommandText = queryText;
			return command;
		}

		/// <summary>
		/// Names of the user tables; empty on failure.
		/// </summary>
		public string[] GetTables()
		{
			LastException = null;
			ArrayList tables = new ArrayList();
			try
			{
				foreach (DataRow row in Open().GetSchema("Tables").Rows)
				{
					if (string.Equals(row["TABLE_TYPE"].ToString(), "TABLE", StringComparison.OrdinalIgnoreCase))
						tables.Add(row["TABLE_NAME"].ToString());
				}
			}
			catch (Exception ex)
			{
				LastException = ex;
				tables.Clear();
			}
			return (string[])tables.ToArray(typeof(string));
		}

		/// <summary>
		/// Structure of a table as the provider describes it; null on failure.
		/// </summary>
		public IDbFieldCollection GetFields(string tableName)
		{
			LastException = null;
			try
			{
				IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
				using (IDataReader reader = CreateCommand("SELECT * FROM [" + tableName + "]").ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
				{
					foreach (DataRow row in reader.GetSchemaTable().Rows)
					{
						int size = row["ColumnSize"] is int ? (int)row["ColumnSize"] : 0;
						IDbField field = DbObjectFactory.GetField(row["ColumnName"].ToString(), GetFieldType((Type)row["DataType"], size));
						field.Nullable = true.Equals(row["AllowDBNull"]);
						field.IsAutoIncrement = true.Equals(row["IsAutoIncrement"]);
						fields.Add(field);
					}
				}
				return fields;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return null;
			}
		}

		private static eFieldType GetFieldType(Type type, int size)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return eFieldType.Long;
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return eFieldType.Double;
				case TypeCode.String:
					return (size >= 1 && size <= 255) ? eFieldType.Text : eFieldType.Memo;
				case TypeCode.Boolean:
					return eFieldType.Boolean;
				case TypeCode.DateTime:
					return eFieldType.Date;
			}
			return type == typeof(Guid) ? eFieldType.GUID : eFieldType.Binary;
		}

		public bool Execute(string queryText)
		{
			LastException = null;
			try
			{
				CreateCommand(queryText).ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return false;
			}
		}

		/// <summary>
		/// Runs every statement in one transaction; the first failure rolls all of them back.
		/// </summary>
		public bool Execute(QueryTransaction transaction)
		{
			LastException = null;
			DbTransaction current = null;
			try
			{
				current = Open().BeginTransaction();
				foreach (string queryText in transaction)
				{
					DbCommand command = CreateCommand(queryText);
					command.Transaction = current;
					command.ExecuteNonQuery();
				}
				current.Commit();
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				if (current != null)
					current.Rollback();
				return false;
			}
		}

		/// <summary>
		/// The caller closes the reader; null on failure.
		/// </summary>
		public IDataReader GetReader(string queryText)
		{
			LastException = null;
			try
			{
				return CreateCommand(queryText).ExecuteReader();
			}
			catch (Exception ex)
			{
				LastException = ex;
				return null;
			}
		}

		/// <summary>
		/// Renames columns (key: old name, value: new name). Access SQL has no RENAME COLUMN, so
		/// each column is added under its new name with the old definition, filled from the old
		/// one, which is then dropped; all in one transaction.
		/// </summary>
		public bool Rename(string tableName, Hashtable fieldsName)
		{
			IDbFieldCollection fields = GetFields(tableName);
			if (fields == null)
				return false;
			QueryTransaction transaction = new QueryTransaction();
			foreach (DictionaryEntry entry in fieldsName)
			{
				if (fields.ContainsKey(entry.Key.ToString()) == false)
				{
					LastException = new Exception("Cannot find the field '" + entry.Key + "'");
					return false;
				}
				IDbField field = fields[entry.Key.ToString()].Clone();
				field.Name = entry.Value.ToString();
				transaction.Add(string.Format("ALTER TABLE [{0}] ADD COLUMN {1}", tableName, field.GetFieldDefinition()));
				transaction.Add(string.Format("UPDATE [{0}] SET [{1}]=[{2}]", tableName, entry.Value, entry.Key));
				transaction.Add(string.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]", tableName, entry.Key));
			}
			return Execute(transaction);
		}

		/// <summary>
		/// Text to put between quotes: each quote is doubled.
		/// </summary>
		public static string FormatString(string value)
		{
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Auto-increment fields are left out: the database numbers them.
		/// </summary>
		public static string GetInsertQuery(string tableName, IDbFieldCollection fields)
		{
			StringBuilder names = new StringBuilder();
			StringBuilder values = new StringBuilder();
			foreach (IDbField field in fields)
			{
				if (field == null || field.IsAutoIncrement)
					continue;
				if (names.Length > 0)
				{
					names.Append(", ");
					values.Append(", ");
				}
				names.Append("[" + field.Name + "]");
				values.Append(field.GetValueForQuery());
			}
			return string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName, names, values);
		}

		/// <summary>
		/// Auto-increment fields are left out; whereClause is appended as it is.
		/// </summary>
		public static string GetUpdateQuery(string tableName, IDbFieldCollection fields, string whereClause)
		{
			StringBuilder values = new StringBuilder();
			foreach (IDbField field in fields)
			{
				if (field == null || field.IsAutoIncrement)
					continue;
				if (values.Length > 0)
					values.Append(", ");
				values.Append("[" + field.Name + "]=" + field.GetValueForQuery());
			}
			return string.Format("UPDATE [{0}] SET {1}", tableName, values) + whereClause;
		}

		/// <summary>
		/// Column ordinals of the reader keyed by column name.
		/// </summary>
		public static Hashtable GetSchemaTable(IDataReader reader)
		{
			Hashtable columns = new Hashtable();
			for (int i = 0; i < reader.FieldCount; i++)
				columns[reader.GetName(i)] = i;
			return columns;
		}

		/// <summary>
		/// Closes the connection; a later call opens it again.
		/// </summary>
		public void Dispose()
		{
			if (_connection != null)
				_connection.Close();
		}
	}
}
