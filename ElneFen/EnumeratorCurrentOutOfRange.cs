/*
 * Thrown by EnumeratorBase when Current is read before MoveNext or after Reset; Message returns
 * the fixed text below.
 */
using System;

namespace ElneFen
{
	public class EnumeratorCurrentOutOfRange : System.Exception
	{
		private const string MESSAGE = "Cannot obtain the Current object from the enumerator." +
										@"The MoveNext() method was not called or the enumerator was reset.";
		string m_strMessage = string.Empty;
	
		/// <summary>
		/// Constructor : SetMessage
		/// </summary>
		public EnumeratorCurrentOutOfRange()

		{
			m_strMessage = MESSAGE;
		}

		public override string Message
		{
			get
			{
				return m_strMessage;
			}
		}
	}
}
