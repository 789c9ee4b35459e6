using System.Collections;
using System.Data;
using ElneFen.SyvonixDAL;

namespace ElneFen
{
	/// <summary>
	/// Raised while a list operation goes on.
	/// </summary>
	public delegate void OnProgress(object sender, EventProgressArgs e);

	/// <summary>
	/// Which case of a duplicate group is kept.
	/// </summary>
	public enum eRemoveDuplicatesRules
	{
		/// <summary>
		/// Keeps the first case (lowest id) of each group.
		/// </summary>
		RemoveFirst,
		/// <summary>
		/// Keeps the last case (highest id) of each group.
		/// </summary>
		RemoveLast
	}

	/// <summary>
	/// A list of cases (AskListe) and calls (AskAppel) held in one database file.
	/// </summary>
	public interface ISyvonixList : IExceptionable
	{
		string FileName
		{
			get;
		}

		IDbDatabase Database
		{
			get;
		}

		event OnProgress Progress;

		bool CreateNew(string outputFileName, string inputConnectionString, string tableName, ArrayList columnNames, ArrayList columnTypes, string telephoneColumnName, string emailColumnName, bool prefixTelWithZero);

		bool MergeList(string connectionString, string tableName, Hashtable columnLinks, bool prefixTelWithZero);

		bool Export(string fileName, ArrayList fieldsName, string sqlQuery, string sqlQueryForCount, bool addCallWhenList, bool prefixWithZero);

		DataTable GetRecords();

		bool AddFields(IDbFieldCollection fields);

		bool RemoveFields(ArrayList fieldsName);

		bool RenameFields(Hashtable fieldsName);

		DataTable SearchDuplicates(ArrayList fieldsName);

		bool RemoveDuplicates(ArrayList fieldsName, eRemoveDuplicatesRules rules);

		bool AddRecord(IDbFieldCollection record);

		bool AddRecord(ArrayList records);

		bool UpdateRecord(IDbFieldCollection record);

		bool UpdateRecord(ArrayList records);

		bool DeleteRecord(int id);

		bool DeleteRecord(ArrayList ids);

		ICallStates GetReport();

		void Close();

		bool Clean();

		bool IsUpToDate();

		ISyvonixList UpgradeListFormat();
	}
}
