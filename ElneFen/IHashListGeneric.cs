/*
 * Contract for items reached both by position and by string key, as HashListGeneric implements it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
    public interface IHashListGeneric<T>
	{
		void Add(T Item);
		
		void Replace(string Key,T Item);

		void RemoveAt(string Key);

		void Clear();
		
		bool ContainsKey(string Key);
		
		int Count{get;}

		T this[string Key]{get;set;}

		T this[int Index] {get;set;}

        System.Collections.Generic.IEnumerator<T> GetEnumerator();
	}
}
