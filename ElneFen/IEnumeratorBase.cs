/*
 * These interfaces redeclare Current and GetEnumerator with new, hiding the inherited members of
 * the same signature.
 */
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
	public interface IEnumeratorBase<T> : IEnumerator<T>
	{
		new T Current
		{
			get;
		}
	}

    public interface IEnumerableBase<T> : IEnumerable<T>
    {
        new IEnumerator<T> GetEnumerator();
    }
}
