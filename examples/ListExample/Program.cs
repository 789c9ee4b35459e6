// Example caller of ElneFen: creates a list from every column of a source table, prints the
// list's report and exports the list to CSV.
using System;
using System.Collections;
using System.IO;
using ElneFen;
using ElneFen.SyvonixDAL;

namespace ListExample
{
	class Program
	{
		static int Main(string[] args)
		{
			// Anything other than exactly four arguments prints the usage and exits with 2. Every
			// later failure prints the last exception and exits with 1.
			if (args.Length != 4)
			{
				Console.WriteLine("usage: ListExample.exe SOURCE TABLE TELEPHONE_COLUMN OUTPUT.lst");
				return 2;
			}
			// The source is opened through the ACE OLE DB provider, so it must be a file that
			// provider reads. The same connection string is passed on to CreateNew.
			string source = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;data source={0};", args[0]);
			Query query = QueryFactory.GetQuery(source);
			IDbFieldCollection fields = query.GetFields(args[1]);
			if (fields == null)
			{
				Console.WriteLine(query.LastException);
				return 1;
			}
			// Every column of the table is copied. Names and types are gathered in the same order
			// because CreateNew takes them as two parallel lists.
			ArrayList names = new ArrayList();
			ArrayList types = new ArrayList();
			foreach (IDbField field in fields)
			{
				names.Add(field.Name);
				types.Add(field.Type);
			}

			ISyvonixList list = ListFactory.GetList();
			list.Progress += (sender, e) => Console.WriteLine("{0,3}% {1}", e.Percentage, e.Text);
			// The telephone column comes from the command line, and an empty string is passed
			// where the e-mail column name goes.
			if (list.CreateNew(args[3], source, args[1], names, types, args[2], string.Empty, false) == false)
				return Fail(list);

			// Reopens the written list file, so the report and the export work on what CreateNew
			// saved.
			list = ListFactory.GetList(args[3]);
			ICallStates report = list.GetReport();
			if (report == null)
				return Fail(list);
			foreach (ICallStateItem state in report)
				Console.WriteLine("{0} {1} {2}: {3}", state.Type, state.StateCode, state.Name, state.ReportCount);

			ArrayList columns = new ArrayList();
			foreach (IDbField field in list.Database[ListFactory.ListTableName].Fields)
				columns.Add(field.Name);
			// The CSV goes beside the list with only the extension swapped. Export chooses the
			// output format from that extension.
			string csv = Path.ChangeExtension(args[3], FileExtension.CSV);
			// Both queries cover the whole AskListe table, and the second one only counts its
			// rows.
			if (list.Export(csv, columns, "SELECT * FROM [AskListe]", "SELECT count(*) AS CountOfRecord FROM [AskListe]", false, false) == false)
				return Fail(list);
			list.Close();
			Console.WriteLine("Exported to " + csv);
			return 0;
		}

		static int Fail(ISyvonixList list)
		{
			Console.WriteLine(list.LastException);
			return 1;
		}
	}
}
