namespace ElneFen
{
	/// <summary>
	/// Liste des extensions supportées par le Lister
	/// </summary>
	public sealed class FileExtension
	{
		/// <summary>
		/// Extensions include the leading dot and are lower case, so comparisons against other
		/// casing need an explicit case-insensitive check.
		/// </summary>
		public const string EXCEL = ".xls";
		public const string EXCEL_X = ".xlsx";
		public const string ACCESS = ".mdb";
		public const string ACCESS_X = ".accdb";
		/// <summary>
		/// Lock file created beside an open database, listed so it can be recognised rather than
		/// opened.
		/// </summary>
		public const string ACCESS_LOCKED = ".ldb";
		public const string CSV = ".csv";
		public const string ZIP = ".zip";
		public const string XML = ".xml";
		public const string LIST = ".lst";
	}
}
