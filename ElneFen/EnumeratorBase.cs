using System;
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
	/// <summary>
	/// Forward-only enumerator over an ArrayList it does not own or copy.
	/// </summary>
	public class EnumeratorBase<T> : System.Collections.Generic.IEnumerator<T>
	{
		/// <summary>
		/// Array list containing enumerator elements
		/// </summary>
		System.Collections.ArrayList m_arrList;
		/// <summary>
		/// Value of current element. I use a variable to avoid the instantiation of an object type.
		/// </summary>
		int m_nCurrentElement = -1;

		/// <summary>
		/// Enumerator: It sets the private element m_arrList on the elements that will be scanned.
		/// </summary>
		/// <param name="List">A collection of objects using the IBasicCollection interface or the IBasicList interface.</param>
		public EnumeratorBase(System.Collections.ArrayList List)
		{
			Init(List);
		}

		protected void Init(System.Collections.ArrayList List)
		{
			m_nCurrentElement = -1;
			m_arrList = List;
		}
		#region IEnumerator<T> Members

        public T Current
        {
            get
            {
                if (m_nCurrentElement == -1)
                    throw new EnumeratorCurrentOutOfRange();
                // After MoveNext returns false the index equals Count, so reading Current then
                // throws from the list rather than this class.
                return (T)m_arrList[m_nCurrentElement];
            }
        }

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// After disposal MoveNext dereferences a null list and throws.
			m_arrList = null;
			m_nCurrentElement = -1;
		}

		#endregion

		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (m_nCurrentElement == -1)
					throw new EnumeratorCurrentOutOfRange();
				return (T)m_arrList[m_nCurrentElement];
			}
		}

		public  bool MoveNext()
		{
			// For an empty list the index is never advanced, so Current keeps throwing the custom
			// exception.
			if (m_arrList.Count == 0)
				return false;
			m_nCurrentElement++;
			// Advances even past the end; repeated calls keep returning false.
			return (m_nCurrentElement < m_arrList.Count);
		}

		public void Reset()
		{
			m_nCurrentElement = -1;
		}

		#endregion
	}
}
