namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Column types of a list; DbField writes the integer value to XML.
	/// </summary>
	public enum eFieldType
	{
		Long,
		Double,
		Text,
		Memo,
		Boolean,
		Date,
		GUID,
		Binary,
		/// <summary>
		/// The text type under the name the condition builder uses.
		/// </summary>
		Number = Text
	}

	public interface IDbField : IHashListItem
	{
		string Name { get; set; }

		string IndexName { get; set; }

		eFieldType Type { get; set; }

		object Value { get; set; }

		int ValueAsInt { get; set; }

		double ValueAsDouble { get; set; }

		string ValueAsString { get; set; }

		string ValueAsGUID { get; set; }

		bool ValueAsBool { get; set; }

		bool IsAutoIncrement { get; set; }

		bool Nullable { get; set; }

		string GetValueForQuery();

		string GetFieldDefinition();

		string ToXml();

		IDbField Clone();
	}

	public interface IDbFieldCollection : IHashListGeneric<IDbField>
	{
		string ToXml();

		IDbFieldCollection Clone();
	}

	public interface IDbTable : IHashListItem, IExceptionable
	{
		string TableName { get; }

		IDbFieldCollection Fields { get; set; }

		string GetCreateQuery();

		string GetCreateIndexQuery();

		string GetDropQuery();

		string ToXml();
	}

	public interface IDbDatabase : IHashListGeneric<IDbTable>, IExceptionable
	{
		string ToXml();

		bool CreateDatabase(string filePath);
	}
}
