namespace ElneFen
{
	/// <summary>
	/// Kind of result a call state describes; written to the states file as its integer value.
	/// </summary>
	public enum eStateType
	{
		Telephony,
		Web
	}

	/// <summary>
	/// Call states, from the states file or counted in a list's report.
	/// </summary>
	public interface ICallStates : IBasicList<ICallStateItem>
	{
		void Add(int stateCode, eStateType type, string name);
	}

	public interface ICallStateItem
	{
		int StateCode
		{
			get;
		}

		eStateType Type
		{
			get;
		}

		string Name
		{
			get;
		}

		int ReportCount
		{
			get;
		}

		ICallSubStates GetSubStates();
	}

	public interface ICallSubStates : IBasicList<ICallSubStateItem>
	{
	}

	public interface ICallSubStateItem
	{
		int SubStateCode
		{
			get;
		}

		int ReportCount
		{
			get;
		}
	}
}
