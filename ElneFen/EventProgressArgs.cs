/*
 * Holds a progress percentage and a text, set once in the constructor and read-only afterwards.
 */
namespace ElneFen
{
	public class EventProgressArgs 
	{
		int _nPercentage;
		string _strText = string.Empty; 

		public EventProgressArgs(int Percentage, string Text)
		{
			_nPercentage = Percentage;
			_strText = Text;
		}

		public int Percentage
		{
			get { return _nPercentage; }
		}

		public string Text
		{
			get { return _strText; }
		}
	}
}
