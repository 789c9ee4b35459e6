namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Statements that Query.Execute runs in one transaction, in the order they were added.
	/// </summary>
	public class QueryTransaction : BasicListBase<string>
	{
	}
}
