using System;
using System.Collections;
using System.Data;
using System.IO;
using ElneFen;
using ElneFen.SyvonixDAL;
using Xunit;

// QueryFactory's cache, the call states and the translations are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Files of the tests, each test in a folder of its own, made through the project's calls.
	/// </summary>
	static class TestFiles
	{
		public static readonly string SettingsFolder = Locations.GetConfigurableSettingsFolderPath();

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "elnefen-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string ConnectionString(string file)
		{
			return string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", file);
		}

		public static object[] Row(params object[] values)
		{
			return values;
		}

		/// <summary>
		/// A table of the given fields and rows in a new file.
		/// </summary>
		public static string MakeDatabase(string file, IDbTable table, params object[][] rows)
		{
			IDbDatabase database = DbObjectFactory.GetDatabaseStructure();
			database.Add(table);
			Assert.True(database.CreateDatabase(file), Message(database.LastException));
			Query query = QueryFactory.GetQuery(ConnectionString(file));
			foreach (object[] row in rows)
			{
				for (int i = 0; i < row.Length; i++)
					table.Fields[i].Value = row[i];
				Assert.True(query.Execute(Query.GetInsertQuery(table.TableName, table.Fields)), Message(query.LastException));
			}
			return file;
		}

		/// <summary>
		/// Source table Contacts: Name, Phone, Mail, Age.
		/// </summary>
		public static string MakeSource(string file, params object[][] rows)
		{
			IDbTable table = DbObjectFactory.GetTable("Contacts");
			table.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("Phone", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("Mail", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("Age", eFieldType.Long));
			return MakeDatabase(file, table, rows);
		}

		/// <summary>
		/// A list created from a source of rows (name, phone, mail, age), with Name and Age.
		/// </summary>
		public static ISyvonixList MakeList(string folder, params object[][] rows)
		{
			string source = MakeSource(Path.Combine(folder, "source.mdb"), rows);
			string file = Path.Combine(folder, "list.lst");
			ISyvonixList list = ListFactory.GetList();
			Assert.True(list.CreateNew(file, ConnectionString(source), "Contacts", new ArrayList { "Name", "Age" }, new ArrayList { eFieldType.Text, eFieldType.Long }, "Phone", "Mail", false), Message(list.LastException));
			return ListFactory.GetList(file);
		}

		/// <summary>
		/// A list of the old format: deprecated field names and ids given by the file's maker.
		/// </summary>
		public static string MakeOldList(string file)
		{
			IDbTable table = DbObjectFactory.GetTable(ListFactory.ListTableName);
			table.Fields.Add(DbObjectFactory.GetField("AskInterview", eFieldType.Long));
			table.Fields.Add(DbObjectFactory.GetField("AskTelephone", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("AskEmail", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("AskDateRappel", eFieldType.Date));
			table.Fields.Add(DbObjectFactory.GetField("AskLastState", eFieldType.Long));
			table.Fields.Add(DbObjectFactory.GetField("AskIsOverCallback", eFieldType.Boolean));
			table.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			MakeDatabase(file, table,
				Row(5, "0611", "a@x", new DateTime(2026, 1, 2, 10, 0, 0), 3, false, "Ann"),
				Row(9, "0622", "b@x", null, 4, true, "Bob"));
			Query query = QueryFactory.GetQuery(ConnectionString(file));
			Assert.True(query.Execute(ListFactory.GetListStructure()[ListFactory.CallTableName].GetCreateQuery()), Message(query.LastException));
			AddCall(query, 9, 4);
			AddCall(query, 9, 5);
			AddCall(query, 5, 3);
			QueryFactory.RemoveCacheQuery(ConnectionString(file));
			return file;
		}

		public static void AddCall(Query query, int caseId, int state)
		{
			IDbFieldCollection call = ListFactory.GetListStructure()[ListFactory.CallTableName].Fields.Clone();
			call["AskInterview"].Value = caseId;
			call["AskEtat"].Value = state;
			Assert.True(query.Execute(Query.GetInsertQuery(ListFactory.CallTableName, call)), Message(query.LastException));
		}

		public static Query QueryOf(ISyvonixList list)
		{
			return QueryFactory.GetQuery(ConnectionString(list.FileName));
		}

		/// <summary>
		/// Values of one column of a table in row order.
		/// </summary>
		public static ArrayList Column(Query query, string sql, string column)
		{
			ArrayList values = new ArrayList();
			IDataReader reader = query.GetReader(sql);
			Assert.True(reader != null, Message(query.LastException));
			while (reader.Read())
				values.Add(reader[column]);
			reader.Close();
			return values;
		}

		public static string Message(Exception ex)
		{
			return ex == null ? string.Empty : ex.ToString();
		}
	}
}
