/*
 * Index-based list contract over T; BasicListBase implements it by delegating every member to an
 * ArrayList.
 */
using System;
using System.Collections;

namespace ElneFen
{
	public interface IBasicList<T>
	{
		void Add(T Item);
		
		void Insert(int Index,T Item); 

		int IndexOf(T Item); 

		int IndexOf(T Item,int StartIndex); 

		void Remove(T Item); 

		void RemoveAt(int Index); 

		int Count{get;}

		void Clear();	

		T this[int Index] {get;set;}

        System.Collections.Generic.IEnumerator<T> GetEnumerator();
	}
}
