/*
 * Keeps items of type T in a private untyped ArrayList and hands each list operation to it,
 * casting back to T on read. Foreach walks the same ArrayList through EnumeratorBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
	[Serializable]
	public abstract class BasicListBase<T> : IBasicList<T>,ICollectionBase
	{
		private System.Collections.ArrayList m_arrList = new System.Collections.ArrayList();

		public T this[int Index]
		{
			get { return (T)m_arrList[Index]; }
			// The setter is not virtual, so a derived class overriding Add or Insert never sees
			// items written here.
			set { m_arrList[Index] = value; }
		}
		
		public virtual void Add(T Item)
		{

			m_arrList.Add(Item);
		}

		public virtual void Insert(int Index, T Item)
		{
			m_arrList.Insert(Index, Item);
		}

		public int IndexOf(T Item)
		{
			return m_arrList.IndexOf(Item);
		}

		public int IndexOf(T Item, int StartIndex)
		{
			return m_arrList.IndexOf(Item, StartIndex);
		}

		public virtual void Remove(T Item)
		{
			m_arrList.Remove(Item);
		}

		public virtual void RemoveAt(int Index)
		{
			m_arrList.RemoveAt(Index);
		}

		public int Count
		{
			get { return m_arrList.Count; }
		}

		public virtual void Clear()
		{
			m_arrList.Clear();
		}

		public virtual System.Collections.Generic.IEnumerator<T> GetEnumerator()
		{
			// The enumerator holds the live list, not a copy, so changing the list during a
			// foreach shifts what it yields.
			return new EnumeratorBase<T>(m_arrList);
		}
	}
}
