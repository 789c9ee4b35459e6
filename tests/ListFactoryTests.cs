/*
 * Exercises lists through ListFactory and ISyvonixList on files made by the shared TestFiles
 * helpers. It covers opening and upgrading list files, the list structure merged from a settings
 * file, creating lists from and merging source tables, record and field edits, duplicates,
 * call-state reports, exports, cleaning and closing. ListerStructure.xml and ListerCallStates.xml
 * in SettingsFolder are shared by every test in the process. Tests that write them delete them in
 * finally, and for call states also reset the cached states so that later tests read the defaults.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using ElneFen;
using ElneFen.SyvonixDAL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using static Tests.TestFiles;

namespace Tests
{
	/// <summary>
	/// The lists, through ListFactory as a list manager calls it.
	/// </summary>
	public class ListFactoryTests
	{
		/// <summary>
		/// Each row gives a name, a telephone, an e-mail and an age, in Row's order. The third row
		/// has no e-mail, and in a list the rows get AskInterview ids 1 to 3.
		/// </summary>
		private static readonly object[][] People =
		{
			Row("Ann", "611", "ann@x", 30),
			Row("Bob", "622", "bob@x", 40),
			Row("Cid", "633", null, 50)
		};

		/// <summary>
		/// Collects one column of GetRecords in the order it returns rows, which follows
		/// AskInterview as GetRecords_InIdOrder checks.
		/// </summary>
		private static ArrayList Names(ISyvonixList list, string column)
		{
			ArrayList values = new ArrayList();
			foreach (DataRow row in list.GetRecords().Rows)
				values.Add(row[column]);
			return values;
		}

		[Fact]
		public void OpenList_ReadsStructureAndFormat()
		{
			string folder = NewFolder();
			ISyvonixList list = MakeList(folder, People);
			IDbFieldCollection fields = list.Database[ListFactory.ListTableName].Fields;
			// The fixed Ask columns get their own types, while a source column such as Age keeps
			// its Long type.
			Assert.True(fields["AskInterview"].IsAutoIncrement);
			Assert.Equal(eFieldType.Text, fields["AskTelephone"].Type);
			Assert.Equal(eFieldType.Date, fields["AskAppTime"].Type);
			Assert.Equal(eFieldType.Boolean, fields["AskCallNow"].Type);
			Assert.Equal(eFieldType.Double, fields["AskPriority"].Type);
			Assert.Equal(eFieldType.Memo, fields["AskAppMessage"].Type);
			Assert.Equal(eFieldType.Long, fields["Age"].Type);
			Assert.True(list.Database.ContainsKey(ListFactory.CallTableName));
			Assert.True(list.IsUpToDate());

			// An old-format list is reported as not up to date. Its field is spelled
			// AskIsOverCallBack, and the lookup with a different case fails, so field keys are
			// case-sensitive.
			ISyvonixList old = ListFactory.GetList(MakeOldList(Path.Combine(folder, "old.lst")));
			Assert.False(old.IsUpToDate());
			Assert.True(old.Database[ListFactory.ListTableName].Fields.ContainsKey("AskIsOverCallBack"));
			Assert.False(old.Database[ListFactory.ListTableName].Fields.ContainsKey("AskIsOverCallback"));
		}

		[Fact]
		public void ListStructure_MergesTheSettingsFile()
		{
			string file = Path.Combine(SettingsFolder, "ListerStructure.xml");
			// With the settings file deleted, GetListStructure writes the default file and returns
			// its two tables.
			File.Delete(file);
			try
			{
				IDbDatabase structure = ListFactory.GetListStructure();
				Assert.Equal(2, structure.Count);
				Assert.True(File.Exists(file));

				// The file adds Region to AskListe and a new table, Extra. AskTelephone keeps its
				// built-in Text type whatever the file says, and AskAppel, absent from the file,
				// keeps its fields.
				File.WriteAllText(file, "<Database Version=\"520\"><Table Name=\"AskListe\"><Fields><Field Name=\"Region\" Type=\"2\"/><Field Name=\"AskTelephone\" Type=\"0\"/></Fields></Table>" +
					"<Table Name=\"Extra\"><Fields><Field Name=\"Code\" Type=\"0\"/></Fields></Table></Database>");
				structure = ListFactory.GetListStructure();
				Assert.Equal(eFieldType.Text, structure["AskListe"].Fields["Region"].Type);
				Assert.Equal(eFieldType.Text, structure["AskListe"].Fields["AskTelephone"].Type);
				Assert.Equal(eFieldType.Long, structure["Extra"].Fields["Code"].Type);
				Assert.True(structure["AskAppel"].Fields.ContainsKey("AskEtat"));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void CreateNew_CopiesEverySourceRow()
		{
			string folder = NewFolder();
			string source = MakeSource(Path.Combine(folder, "source.mdb"), People);
			string file = Path.Combine(folder, "new.lst");
			ISyvonixList list = ListFactory.GetList();
			System.Collections.Generic.List<int> progress = new System.Collections.Generic.List<int>();
			list.Progress += (sender, e) => progress.Add(e.Percentage);
			// Names and types are parallel lists, so Name becomes Memo and Age Double. The Phone
			// and Mail source columns fill AskTelephone and AskEmail, and progress reports reach
			// 100.
			Assert.True(list.CreateNew(file, ConnectionString(source), "Contacts", new ArrayList { "Name", "Age" }, new ArrayList { eFieldType.Memo, eFieldType.Double }, "Phone", "Mail", true), Message(list.LastException));
			Assert.Contains(100, progress);

			list = ListFactory.GetList(file);
			Assert.Equal(eFieldType.Memo, list.Database["AskListe"].Fields["Name"].Type);
			Assert.Equal(eFieldType.Double, list.Database["AskListe"].Fields["Age"].Type);
			DataTable records = list.GetRecords();
			Assert.Equal(3, records.Rows.Count);
			// The telephone is stored as 0611, not the source's 611. AskPriority starts at 1.0.
			Assert.Equal("0611", records.Rows[0]["AskTelephone"]);
			Assert.Equal("bob@x", records.Rows[1]["AskEmail"]);
			Assert.Equal("Cid", records.Rows[2]["Name"]);
			Assert.Equal(50.0, records.Rows[2]["Age"]);
			Assert.Equal(1.0, records.Rows[2]["AskPriority"]);

			string refused = Path.Combine(folder, "refused.lst");
			// An unknown column makes CreateNew fail and leaves no file behind.
			Assert.False(ListFactory.GetList().CreateNew(refused, ConnectionString(source), "Contacts", new ArrayList { "Missing" }, null, "Phone", "Mail", false));
			Assert.False(File.Exists(refused));
		}

		[Fact]
		public void MergeList_AddsRowsThroughTheLinks()
		{
			string folder = NewFolder();
			ISyvonixList list = MakeList(folder, People);
			string source = MakeSource(Path.Combine(folder, "more.mdb"), Row("Dan", "644", "dan@x", 60));
			// Links map list columns to source columns. The merged row is appended as the fourth
			// record, with the same leading 0 on its telephone.
			Hashtable links = new Hashtable { { "AskTelephone", "Phone" }, { "Name", "Name" }, { "AskEmail", "Mail" } };
			Assert.True(list.MergeList(ConnectionString(source), "Contacts", links, true), Message(list.LastException));
			DataTable records = list.GetRecords();
			Assert.Equal(4, records.Rows.Count);
			Assert.Equal("Dan", records.Rows[3]["Name"]);
			Assert.Equal("0644", records.Rows[3]["AskTelephone"]);
			Assert.Equal("dan@x", records.Rows[3]["AskEmail"]);

			// MakeSource without rows gives an empty table. Merging it fails and sets
			// LastException.
			string empty = MakeSource(Path.Combine(folder, "empty.mdb"));
			Assert.False(list.MergeList(ConnectionString(empty), "Contacts", links, false));
			Assert.NotNull(list.LastException);
		}

		[Fact]
		public void GetRecords_InIdOrder()
		{
			ISyvonixList list = MakeList(NewFolder(), People);
			// After deleting id 1 and adding a row, the ids are 2, 3 and 4, so id 1 is not reused.
			// GetRecords returns every column of AskListe.
			Assert.True(list.DeleteRecord(1));
			IDbFieldCollection record = DbObjectFactory.GetFieldCollection();
			record.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			record["Name"].Value = "Eve";
			Assert.True(list.AddRecord(record), Message(list.LastException));
			DataTable records = list.GetRecords();
			Assert.Equal(new ArrayList { 2, 3, 4 }, Names(list, "AskInterview"));
			Assert.Equal(new ArrayList { "Bob", "Cid", "Eve" }, Names(list, "Name"));
			Assert.Equal(list.Database["AskListe"].Fields.Count, records.Columns.Count);
		}

		/// <summary>
		/// Without an id the record has no AskInterview field, which suits AddRecord. With an id,
		/// that field tells UpdateRecord which row to change.
		/// </summary>
		private static IDbFieldCollection Record(object id, string name, int result)
		{
			IDbFieldCollection record = DbObjectFactory.GetFieldCollection();
			if (id != null)
				record.Add(DbObjectFactory.GetField("AskInterview", eFieldType.Long));
			record.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			record.Add(DbObjectFactory.GetField("AskLastTelephonyResult", eFieldType.Long));
			if (id != null)
				record["AskInterview"].Value = id;
			record["Name"].Value = name;
			// The call result is filled in so that the test can show add and update never write
			// it.
			record["AskLastTelephonyResult"].Value = result;
			return record;
		}

		[Fact]
		public void AddUpdateDeleteRecords_LeaveCallResultsAlone()
		{
			ISyvonixList list = MakeList(NewFolder(), People);
			Assert.True(list.AddRecord(Record(null, "Dan", 5)), Message(list.LastException));
			Assert.True(list.AddRecord(new ArrayList { Record(null, "Eve", 5), Record(null, "Fay", 5) }));
			Assert.True(list.UpdateRecord(Record(1, "Anna", 7)), Message(list.LastException));
			Assert.True(list.UpdateRecord(new ArrayList { Record(2, "Bobby", 7) }));
			// An id that is not a number is refused even when it would match every row, and so is
			// a delete by text id. Tracing ids: 4, 5 and 6 are added, 1 and 2 are renamed, 3 and 5
			// are deleted, which leaves 1, 2, 4 and 6.
			Assert.False(list.UpdateRecord(Record("1 OR 1=1", "All", 7)));
			Assert.False(list.DeleteRecord(new ArrayList { "x" }));
			Assert.True(list.DeleteRecord(3));
			Assert.True(list.DeleteRecord(new ArrayList { 5 }));

			Assert.Equal(new ArrayList { "Anna", "Bobby", "Dan", "Fay" }, Names(list, "Name"));
			foreach (object result in Names(list, "AskLastTelephonyResult"))
				Assert.Equal(DBNull.Value, result);
		}

		[Fact]
		public void AddRemoveRenameFields()
		{
			ISyvonixList list = MakeList(NewFolder(), People);
			IDbFieldCollection fields = DbObjectFactory.GetFieldCollection();
			fields.Add(DbObjectFactory.GetField("Region", eFieldType.Text));
			fields.Add(DbObjectFactory.GetField("Score", eFieldType.Double));
			// Each field change is written to the file, as reopening it shows. Renaming keeps the
			// data under the new name.
			Assert.True(list.AddFields(fields), Message(list.LastException));
			Assert.True(list.RemoveFields(new ArrayList { "Score" }), Message(list.LastException));
			Assert.True(list.RenameFields(new Hashtable { { "Name", "FullName" } }), Message(list.LastException));

			IDbFieldCollection now = ListFactory.GetList(list.FileName).Database["AskListe"].Fields;
			Assert.Equal(eFieldType.Text, now["Region"].Type);
			Assert.False(now.ContainsKey("Score"));
			Assert.False(now.ContainsKey("Name"));
			Assert.Equal(eFieldType.Text, now["FullName"].Type);
			Assert.Equal(new ArrayList { "Ann", "Bob", "Cid" }, Column(QueryOf(list), "SELECT FullName FROM AskListe ORDER BY AskInterview", "FullName"));
		}

		[Fact]
		public void Duplicates_SearchAndRemoveByRule()
		{
			// The telephones run 1, 1, 2, 1, 3, 3. SearchDuplicates returns all five rows whose
			// telephone repeats, that is every row except c. RemoveFirst leaves the first row of
			// each telephone (a, c, e), and RemoveLast leaves the last one (c, d, f).
			object[][] rows = { Row("a", "1", "", 1), Row("b", "1", "", 1), Row("c", "2", "", 1), Row("d", "1", "", 1), Row("e", "3", "", 1), Row("f", "3", "", 1) };
			ISyvonixList first = MakeList(NewFolder(), rows);
			ArrayList phone = new ArrayList { "AskTelephone" };
			Assert.Equal(5, first.SearchDuplicates(phone).Rows.Count);
			Assert.True(first.RemoveDuplicates(phone, eRemoveDuplicatesRules.RemoveFirst), Message(first.LastException));
			Assert.Equal(new ArrayList { "a", "c", "e" }, Names(first, "Name"));

			ISyvonixList last = MakeList(NewFolder(), rows);
			Assert.True(last.RemoveDuplicates(phone, eRemoveDuplicatesRules.RemoveLast), Message(last.LastException));
			Assert.Equal(new ArrayList { "c", "d", "f" }, Names(last, "Name"));

			// A column name with a bracket breaks the SQL, which gives null and false rather than
			// an exception.
			Assert.Null(last.SearchDuplicates(new ArrayList { "Name]" }));
			Assert.False(last.RemoveDuplicates(new ArrayList { "Name]" }, eRemoveDuplicatesRules.RemoveFirst));
		}

		/// <summary>
		/// GetStates reads the states file once a process: start it again.
		/// </summary>
		private static ICallStates ReloadStates()
		{
			// Clears the private static cache by reflection so that the next GetStates reads the
			// file again.
			typeof(ListFactory).GetField("_StatesInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return ListFactory.GetStates();
		}

		private static ICallStateItem Find(IBasicList<ICallStateItem> states, int code, eStateType type)
		{
			// Searches in order and returns the first state with both the code and the type, or
			// null when none has them.
			for (int i = 0; i < states.Count; i++)
			{
				if (states[i].StateCode == code && states[i].Type == type)
					return states[i];
			}
			return null;
		}

		[Fact]
		public void Report_CountsStatesAndSubStates()
		{
			string file = Path.Combine(SettingsFolder, "ListerCallStates.xml");
			try
			{
				// The file names telephony state 3 and web state 0, and the report takes its names
				// from it.
				File.WriteAllText(file, "<CallStates Version=\"523\"><State Id=\"3\" Type=\"0\" Name=\"Pas de reponse\"/><State Id=\"0\" Type=\"1\" Name=\"Connecte\"/></CallStates>");
				ReloadStates();
				// There are five rows, ids 1 to 5. Ids 1 and 2 get result 3 with sub-results 1 and
				// 2, and id 3 gets telephony 99 and web 0. So -1 ("Never call") counts ids 4 and
				// 5, state 3 counts 2 with two sub-states of 1 each, 99 is "Unknown state", and
				// web -1 counts the four rows other than id 3.
				ISyvonixList list = MakeList(NewFolder(), People[0], People[1], People[2], People[0], People[1]);
				Query query = QueryOf(list);
				Assert.True(query.Execute("UPDATE AskListe SET AskLastTelephonyResult=3, AskLastTelephonySubResult=AskInterview WHERE AskInterview<3"));
				Assert.True(query.Execute("UPDATE AskListe SET AskLastTelephonyResult=99, AskLastWebResult=0 WHERE AskInterview=3"));

				ICallStates report = list.GetReport();
				ICallStateItem never = Find(report, -1, eStateType.Telephony);
				Assert.Equal(2, never.ReportCount);
				Assert.Equal("Never call", never.Name);
				ICallStateItem noAnswer = Find(report, 3, eStateType.Telephony);
				Assert.Equal("Pas de reponse", noAnswer.Name);
				Assert.Equal(2, noAnswer.ReportCount);
				Assert.Equal(2, noAnswer.GetSubStates().Count);
				Assert.Equal(1, noAnswer.GetSubStates()[0].ReportCount);
				Assert.Equal("Unknown state", Find(report, 99, eStateType.Telephony).Name);
				Assert.Equal("Never connected", Find(report, -1, eStateType.Web).Name);
				Assert.Equal(4, Find(report, -1, eStateType.Web).ReportCount);
				Assert.Equal("Connecte", Find(report, 0, eStateType.Web).Name);
			}
			finally
			{
				File.Delete(file);
				ReloadStates();
			}
		}

		[Fact]
		public void States_DefaultsWrittenAndOldFileUpgraded()
		{
			string file = Path.Combine(SettingsFolder, "ListerCallStates.xml");
			try
			{
				File.Delete(file);
				// Without a file the defaults are written, 37 states in all.
				ICallStates states = ReloadStates();
				Assert.Equal(37, states.Count);
				Assert.Equal("Screened out", Find(states, 1005, eStateType.Web).Name);
				Assert.True(File.Exists(file));

				// An older-version file keeps its own names, gains the states it lacks of each
				// type and is rewritten with Version 523.
				File.WriteAllText(file, "<CallStates Version=\"522\"><State Id=\"1\" Type=\"0\" Name=\"Pas de tonalite\"/></CallStates>");
				states = ReloadStates();
				Assert.Equal("Pas de tonalite", Find(states, 1, eStateType.Telephony).Name);
				Assert.NotNull(Find(states, 29, eStateType.Telephony));
				Assert.NotNull(Find(states, 1005, eStateType.Web));
				Assert.Null(Find(states, 1005, eStateType.Telephony));
				Assert.Contains("Version=\"523\"", File.ReadAllText(file));
			}
			finally
			{
				File.Delete(file);
				ReloadStates();
			}
		}

		[Fact]
		public void Export_CsvXlsMdbAndListWithCalls()
		{
			string folder = NewFolder();
			ISyvonixList list = MakeList(folder, People);
			Query query = QueryOf(list);
			// The appointment time is written as the DateTime's current-culture text and read back
			// as a date. The calls belong to interviews 2, 3 and 1 with states 4, 5 and 6.
			Assert.True(query.Execute("UPDATE AskListe SET AskAppTime='" + new DateTime(2026, 3, 4, 5, 6, 7) + "' WHERE AskInterview=2"));
			AddCall(query, 2, 4);
			AddCall(query, 3, 5);
			AddCall(query, 1, 6);
			string where = " FROM [AskListe] WHERE [AskInterview]>1";
			ArrayList fields = new ArrayList { "Name", "AskTelephone", "Age", "AskPeneo", "AskAppTime", "AskCallNow" };

			string csv = Path.Combine(folder, "out.csv");
			// AskInterview > 1 keeps the second and third rows. In the CSV the header is plain,
			// text is quoted, numbers are bare, nulls are empty and Booleans are written as False,
			// giving three lines with the header.
			Assert.True(list.Export(csv, fields, "SELECT *" + where, "SELECT count(*) AS CountOfRecord" + where, false, false), Message(list.LastException));
			string[] lines = File.ReadAllLines(csv);
			Assert.Equal("Name,AskTelephone,Age,AskPeneo,AskAppTime,AskCallNow", lines[0]);
			Assert.Equal("\"Cid\",\"633\",50,,,False", lines[2]);
			Assert.Equal(3, lines.Length);

			string xls = Path.Combine(folder, "out.xls");
			Assert.True(list.Export(xls, fields, "SELECT *" + where, "SELECT count(*) AS CountOfRecord" + where, false, false), Message(list.LastException));
			using (FileStream stream = File.OpenRead(xls))
			{
				// The sheet is named AskListe and row 0 holds the header. Numbers are numeric
				// cells, a null becomes an empty string and a Boolean becomes the text False, and
				// nothing follows the last data row.
				ISheet sheet = new HSSFWorkbook(stream).GetSheet("AskListe");
				Assert.Equal("AskPeneo", sheet.GetRow(0).GetCell(3).StringCellValue);
				Assert.Equal("Bob", sheet.GetRow(1).GetCell(0).StringCellValue);
				Assert.Equal(40.0, sheet.GetRow(1).GetCell(2).NumericCellValue);
				Assert.Equal(string.Empty, sheet.GetRow(1).GetCell(3).StringCellValue);
				Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), sheet.GetRow(1).GetCell(4).DateCellValue);
				Assert.Equal("False", sheet.GetRow(2).GetCell(5).StringCellValue);
				Assert.Null(sheet.GetRow(3));
			}

			string mdb = Path.Combine(folder, "out.mdb");
			Assert.True(list.Export(mdb, fields, "SELECT *" + where, "SELECT count(*) AS CountOfRecord" + where, false, false), Message(list.LastException));
			Query exported = QueryFactory.GetQuery(ConnectionString(mdb));
			// The exported database holds only the chosen fields.
			Assert.Equal(fields.Count, exported.GetFields("AskListe").Count);
			Assert.Equal(new ArrayList { "Bob", "Cid" }, Column(exported, "SELECT Name FROM AskListe", "Name"));

			string lst = Path.Combine(folder, "out.lst");
			// With both flags true, the exported list also carries the calls of the exported rows,
			// relinked to the new ids 1 and 2. The call of interview 1 is left out, and no
			// tmpAskAppel table remains.
			Assert.True(list.Export(lst, fields, "SELECT *" + where, "SELECT count(*) AS CountOfRecord" + where, true, true), Message(list.LastException));
			ISyvonixList copy = ListFactory.GetList(lst);
			Assert.Equal(new ArrayList { "Bob", "Cid" }, Names(copy, "Name"));
			Assert.Equal(new ArrayList { "0622", "0633" }, Names(copy, "AskTelephone"));
			Assert.Equal(new ArrayList { 4, 5 }, Column(QueryOf(copy), "SELECT AskEtat FROM AskAppel ORDER BY AskInterview", "AskEtat"));
			Assert.Equal(new ArrayList { 1, 2 }, Column(QueryOf(copy), "SELECT AskInterview FROM AskAppel ORDER BY AskInterview", "AskInterview"));
			Assert.False(copy.Database.ContainsKey("tmpAskAppel"));

			// An unsupported extension makes Export fail and set LastException.
			Assert.False(list.Export(Path.Combine(folder, "out.txt"), fields, "SELECT *" + where, "SELECT count(*) AS CountOfRecord" + where, false, false));
			Assert.NotNull(list.LastException);
		}

		[Fact]
		public void Clean_ResetsCasesAndDeletesCalls()
		{
			ISyvonixList list = MakeList(NewFolder(), People);
			Query query = QueryOf(list);
			// Clean sets the results to null, the priority to 1 and AskCallNow to false. It keeps
			// the telephone and e-mail and deletes every call.
			Assert.True(query.Execute("UPDATE AskListe SET AskLastTelephonyResult=3, AskPriority=5, AskCallNow=-1"));
			AddCall(query, 1, 3);
			Assert.True(list.Clean(), Message(list.LastException));
			DataRow row = list.GetRecords().Rows[0];
			Assert.Equal(DBNull.Value, row["AskLastTelephonyResult"]);
			Assert.Equal(1.0, row["AskPriority"]);
			Assert.Equal(false, row["AskCallNow"]);
			Assert.Equal("611", row["AskTelephone"]);
			Assert.Equal("ann@x", row["AskEmail"]);
			Assert.Empty(Column(query, "SELECT * FROM AskAppel", "AskInterview"));
		}

		[Fact]
		public void UpgradeListFormat_RenamesFieldsAndRelinksCalls()
		{
			string folder = NewFolder();
			// The upgrade writes a new file named after the old one with " (Converted)". The calls
			// are relinked to the new ids (1, 2, 2), and the helper column AskOldAskInterview does
			// not remain.
			ISyvonixList old = ListFactory.GetList(MakeOldList(Path.Combine(folder, "old.lst")));
			ISyvonixList upgraded = old.UpgradeListFormat();
			Assert.True(upgraded != null, Message(old.LastException));
			Assert.Equal(Path.Combine(folder, "old (Converted).lst"), upgraded.FileName);
			Assert.True(upgraded.IsUpToDate());
			DataTable records = upgraded.GetRecords();
			Assert.Equal(new ArrayList { "Ann", "Bob" }, Names(upgraded, "Name"));
			Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), records.Rows[0]["AskAppTime"]);
			Assert.Equal(4, records.Rows[1]["AskLastTelephonyResult"]);
			Assert.Equal(new ArrayList { 1, 2, 2 }, Column(QueryOf(upgraded), "SELECT AskInterview FROM AskAppel ORDER BY AskInterview", "AskInterview"));
			Assert.False(upgraded.Database["AskListe"].Fields.ContainsKey("AskOldAskInterview"));
		}

		[Fact]
		public void Close_ReleasesAndCompacts()
		{
			// There are 400 rows of 250 characters each, all deleted before Close. Close must
			// compact the file below a quarter of its size and drop the cached Query, so QueryOf
			// then returns a new one.
			object[][] rows = new object[400][];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = Row(new string('x', 250), i.ToString(), "", i);
			ISyvonixList list = MakeList(NewFolder(), rows);
			Assert.Equal(400, list.GetRecords().Rows.Count);
			Query query = QueryOf(list);
			Assert.True(query.Execute("DELETE FROM AskListe"));
			long before = new FileInfo(list.FileName).Length;
			list.Close();
			Assert.True(new FileInfo(list.FileName).Length < before / 4);
			Assert.NotSame(query, QueryOf(list));
			Assert.Empty(Column(QueryOf(list), "SELECT * FROM AskListe", "AskInterview"));
		}
	}
}
