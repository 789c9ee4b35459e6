/*
 * Exercises the data layer on real database files created in fresh folders. It covers table and
 * field definitions and the SQL they emit, structures read back from a file and from XML, the
 * keyed field collection, the cached Query objects with their transactions and renames, and
 * DbFile's compaction and zipped backups. Failures show up as false or null results plus a
 * LastException property, never as thrown exceptions, and most checks rely on that.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using ElneFen;
using ElneFen.SyvonixDAL;
using Xunit;
using static Tests.TestFiles;

namespace Tests
{
	/// <summary>
	/// The data layer: structures, queries and database files.
	/// </summary>
	public class DalTests
	{
		/// <summary>
		/// Builds an auto-increment Id indexed as PRIMARYKEY, plus one field per listed type named
		/// F followed by the type's name. That gives eight fields, the count checked after the XML
		/// round trip.
		/// </summary>
		private static IDbTable AllTypes()
		{
			IDbTable table = DbObjectFactory.GetTable("T");
			table.Fields.Add(DbObjectFactory.GetField("Id", eFieldType.Long));
			table.Fields["Id"].IsAutoIncrement = true;
			table.Fields["Id"].IndexName = "PRIMARYKEY";
			foreach (eFieldType type in new[] { eFieldType.Long, eFieldType.Double, eFieldType.Text, eFieldType.Memo, eFieldType.Boolean, eFieldType.Date, eFieldType.GUID })
				table.Fields.Add(DbObjectFactory.GetField("F" + type, type));
			return table;
		}

		[Fact]
		public void Structure_FromFileAndXmlEqualsWhatWasCreated()
		{
			IDbTable table = DbObjectFactory.GetTable("T");
			table.Fields.Add(DbObjectFactory.GetField("Id", eFieldType.Long));
			table.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			// A Text field gets TEXT(255) when no size is set. A table without an indexed field
			// gives an empty index query.
			Assert.Equal("CREATE TABLE [T]([Id] LONG ,[Name] TEXT(255));", table.GetCreateQuery());
			Assert.Equal(string.Empty, table.GetCreateIndexQuery());
			Assert.Equal("DROP TABLE [T];", table.GetDropQuery());

			table = AllTypes();
			Assert.Equal("CREATE INDEX [PRIMARYKEY] ON [T](Id)", table.GetCreateIndexQuery());
			string file = MakeDatabase(Path.Combine(NewFolder(), "types.mdb"), table);
			IDbDatabase read = DbObjectFactory.GetDatabaseStructure(ConnectionString(file));
			Assert.Equal(1, read.Count);
			// Each field read back from the file keeps its type and auto-increment flag. Every
			// field except the auto-increment one comes back nullable.
			foreach (IDbField field in table.Fields)
			{
				IDbField back = read["T"].Fields[field.Name];
				Assert.Equal(field.Type, back.Type);
				Assert.Equal(field.IsAutoIncrement, back.IsAutoIncrement);
				Assert.Equal(!field.IsAutoIncrement, back.Nullable);
			}

			IDbDatabase database = DbObjectFactory.GetDatabaseStructure();
			database.Add(table);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(database.ToXml());
			IDbDatabase fromXml = DbObjectFactory.GetDatabaseStructure(doc.DocumentElement);
			Assert.Equal(8, fromXml["T"].Fields.Count);
			// The XML round trip gives identical XML. GetFieldCollection also accepts the element
			// two levels down, the first child of the first table.
			Assert.Equal(database.ToXml(), fromXml.ToXml());
			Assert.Equal(8, DbObjectFactory.GetFieldCollection(doc.DocumentElement.FirstChild.FirstChild).Count);

			// Without the Version attribute, reading the XML gives an empty structure and raises
			// no error.
			doc.DocumentElement.RemoveAttribute("Version");
			Assert.Equal(0, DbObjectFactory.GetDatabaseStructure(doc.DocumentElement).Count);
		}

		private static string Literal(eFieldType type, object value, bool nullable = false)
		{
			IDbField field = DbObjectFactory.GetField("F", type);
			// Nullable is set before Value, because GetValueForQuery uses both to choose the
			// literal.
			field.Nullable = nullable;
			field.Value = value;
			return field.GetValueForQuery();
		}

		[Fact]
		public void Field_LiteralsDefinitionsAndClone()
		{
			// Quotes are doubled. A null Text or Memo value gives an empty quoted string unless
			// the field is nullable, in which case it gives null. A null Long gives 0, an empty
			// Date gives null, and a Boolean gives -1 or 0 whether it comes as text or as a bool.
			Assert.Equal("'O''Brien'", Literal(eFieldType.Text, "O'Brien"));
			Assert.Equal("''", Literal(eFieldType.Memo, null));
			Assert.Equal("null", Literal(eFieldType.Text, null, true));
			Assert.Equal("0", Literal(eFieldType.Long, null));
			Assert.Equal("null", Literal(eFieldType.Date, ""));
			Assert.Equal("-1", Literal(eFieldType.Boolean, "-1"));
			Assert.Equal("0", Literal(eFieldType.Boolean, "0"));
			Assert.Equal("-1", Literal(eFieldType.Boolean, true));
			Assert.Equal("{00000000-0000-0000-0000-000000000000}", Literal(eFieldType.GUID, null));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// A Double keeps a point as its decimal separator even under a culture that uses a
				// comma. The culture is restored in finally so that later tests keep their own.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
				Assert.Equal("3.5", Literal(eFieldType.Double, 3.5));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			IDbField id = DbObjectFactory.GetField("Id", eFieldType.Long);
			id.IsAutoIncrement = true;
			Assert.Equal("[Id] AUTOINCREMENT", id.GetFieldDefinition());
			Assert.Equal(string.Empty, DbObjectFactory.GetField("B", eFieldType.Binary).GetFieldDefinition());
			// Clone gives a separate object: renaming the copy leaves the original's name alone,
			// while the flags are copied.
			IDbField copy = id.Clone();
			copy.Name = "Other";
			Assert.Equal("Id", id.Name);
			Assert.True(copy.IsAutoIncrement);
		}

		[Fact]
		public void HashList_KeepsTheFirstOfAKeyAndReindexesOnRemove()
		{
			// Adding a second field under an existing key is ignored: the first one stays and the
			// count is 3. A missing key returns null rather than throwing.
			IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
			fields.Add(DbObjectFactory.GetField("A", eFieldType.Text));
			fields.Add(DbObjectFactory.GetField("A", eFieldType.Long));
			fields.Add(DbObjectFactory.GetField("B", eFieldType.Date));
			fields.Add(DbObjectFactory.GetField("C", eFieldType.Memo));
			Assert.Equal(3, fields.Count);
			Assert.Equal(eFieldType.Text, fields["A"].Type);
			Assert.Null(fields["Missing"]);
			// Removing by key moves later entries down (C goes from position 2 to 1) and keeps
			// them reachable by key. Replace swaps both the key and the field.
			fields.RemoveAt("A");
			Assert.Equal(eFieldType.Memo, fields["C"].Type);
			Assert.Equal("C", fields[1].Name);
			fields.Replace("B", DbObjectFactory.GetField("D", eFieldType.Double));
			Assert.False(fields.ContainsKey("B"));
			Assert.Equal(eFieldType.Double, fields["D"].Type);
		}

		[Fact]
		public void Query_ExecuteReadTransactionRename()
		{
			string folder = NewFolder();
			string file = Path.Combine(folder, "q.mdb");
			Assert.True(QueryFactory.CreateDatabase(file));
			string cs = ConnectionString(file);
			Query query = QueryFactory.GetQuery(cs);
			// GetQuery caches one Query per connection string and ignores case. RemoveCacheQuery
			// drops the entry, so the next call builds a new Query.
			Assert.Same(query, QueryFactory.GetQuery(cs.ToUpper()));
			Assert.True(query.Execute("CREATE TABLE [T]([Id] AUTOINCREMENT ,[Name] TEXT(255))"), Message(query.LastException));
			Assert.Equal(new[] { "T" }, query.GetTables());

			IDbFieldCollection fields = query.GetFields("T");
			fields["Name"].Value = "Ann";
			// The insert leaves out the auto-increment Id. The update appends the given WHERE text
			// unchanged.
			Assert.Equal("INSERT INTO [T] ([Name]) VALUES ('Ann')", Query.GetInsertQuery("T", fields));
			Assert.Equal("UPDATE [T] SET [Name]='Ann' WHERE Id=1", Query.GetUpdateQuery("T", fields, " WHERE Id=1"));
			// A failed Execute returns false and sets LastException, and the next successful one
			// clears it back to null. GetReader and GetFields return null for a missing table.
			Assert.False(query.Execute("INSERT INTO [Nowhere] VALUES (1)"));
			Assert.NotNull(query.LastException);
			Assert.True(query.Execute(Query.GetInsertQuery("T", fields)));
			Assert.Null(query.LastException);
			Assert.Null(query.GetReader("SELECT * FROM [Nowhere]"));
			Assert.Null(query.GetFields("Nowhere"));

			QueryTransaction transaction = new QueryTransaction();
			transaction.Add(Query.GetInsertQuery("T", fields));
			transaction.Add("INSERT INTO [Nowhere] VALUES (1)");
			// A transaction with one failing statement returns false. Afterwards only two rows
			// exist, ids 1 and 2 from the single insert and the rerun, so the failed transaction
			// left nothing.
			Assert.False(query.Execute(transaction));
			transaction.RemoveAt(1);
			Assert.True(query.Execute(transaction));
			Assert.Equal(new ArrayList { 1, 2 }, Column(query, "SELECT Id FROM T", "Id"));

			// Rename takes a table of old to new column names and keeps the data. Renaming a
			// column that no longer exists fails.
			Assert.True(query.Rename("T", new Hashtable { { "Name", "FullName" } }), Message(query.LastException));
			Assert.Equal(new ArrayList { "Ann", "Ann" }, Column(query, "SELECT FullName FROM T", "FullName"));
			Assert.False(query.Rename("T", new Hashtable { { "Name", "Again" } }));

			QueryFactory.RemoveCacheQuery(cs);
			Assert.NotSame(query, QueryFactory.GetQuery(cs));
			// A connection string to a missing file still yields a Query, with LastException
			// already set.
			Assert.NotNull(QueryFactory.GetQuery(ConnectionString(Path.Combine(folder, "missing.mdb"))).LastException);
		}

		[Fact]
		public void DbFile_CompactBackupAndRefusals()
		{
			// A folder name this long leaves no room for a temporary file beside the folder.
			string folder = Path.Combine(NewFolder(), new string('f', 240));
			Directory.CreateDirectory(folder);
			IDbTable table = DbObjectFactory.GetTable("T");
			table.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.Memo));
			object[][] rows = new object[300][];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = Row(new string('x', 1000));
			string file = MakeDatabase(Path.Combine(folder, "list.mdb"), table, rows);
			// Every row holds 1000 characters, so the delete removes all 300. The cached Query is
			// dropped before compacting, and afterwards the file must be under a quarter of its
			// size with no other file left in the folder.
			Assert.True(QueryFactory.GetQuery(ConnectionString(file)).Execute("DELETE FROM T WHERE Name<>''"));
			QueryFactory.RemoveCacheQuery(ConnectionString(file));
			long before = new FileInfo(file).Length;
			Assert.True(DbFile.Compact(file), Message(DbFile.LastException));
			Assert.True(new FileInfo(file).Length < before / 4);
			Assert.Equal(new[] { file }, Directory.GetFiles(folder));

			string backups = NewFolder();
			// The backup folder is passed with a trailing separator. The zip is named after the
			// database plus an underscore and fourteen digits, and it unzips to an .mdb with the
			// zip's base name.
			string zip = DbFile.DoBackup(file, backups + Path.DirectorySeparatorChar);
			Assert.Matches(@"list_\d{14}\.zip$", zip);
			Assert.Equal(new[] { zip }, Directory.GetFiles(backups));
			Assert.True(new Zipper(zip).UnZip(backups + Path.DirectorySeparatorChar));
			string copy = Path.Combine(backups, Path.GetFileNameWithoutExtension(zip) + ".mdb");
			Assert.Equal(new[] { "T" }, QueryFactory.GetQuery(ConnectionString(copy)).GetTables());

			// A .ldb lock file beside the database makes Compact refuse. A missing file is refused
			// too, and LastException is set.
			File.WriteAllText(Path.Combine(folder, "list.ldb"), string.Empty);
			Assert.False(DbFile.Compact(file));
			Assert.False(DbFile.Compact(Path.Combine(folder, "missing.mdb")));
			Assert.NotNull(DbFile.LastException);
		}
	}
}
