using System;
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
    /// <summary>
    /// Keeps insertion order in a list and maps each key to its position, so both indexers stay
    /// consistent only while that map is accurate.
    /// </summary>
    public abstract class HashListGeneric<T> : IHashListGeneric<T>
	{
		/// <summary>
		/// Store objects
		/// </summary>
		 System.Collections.ArrayList _arrData = new System.Collections.ArrayList();
		System.Collections.Hashtable _IndexByKey = new System.Collections.Hashtable();

		public void Add(T Item)
		{

			// Throws InvalidCastException if T does not implement IHashListItem.
			IHashListItem ch = ((IHashListItem)Item);
			// Duplicate keys are ignored silently; the first item added with that key is kept.
			if (_IndexByKey.ContainsKey(ch.Key))					
				return;
			int Index = _arrData.Count;
			_arrData.Add(Item);
			_IndexByKey.Add(ch.Key, Index);
		}

		/// <summary>
		/// Unknown keys are ignored. The new item may carry a different key, which takes over the
		/// same position; a key that belongs to another item throws before anything changes.
		/// </summary>
		public void Replace(string Key, T Item)
		{
			if (_IndexByKey.ContainsKey(Key)== false)	
				return;
			int nIndex = (int)_IndexByKey[Key];
			IHashListItem ch = ((IHashListItem)Item);
			if (ch.Key != Key && _IndexByKey.ContainsKey(ch.Key))
				throw new ArgumentException("An item with the key '" + ch.Key + "' already exists");
			_IndexByKey.Remove(Key);
			_arrData[nIndex] = Item;
			
			_IndexByKey.Add(ch.Key, nIndex);
		}

		public void RemoveAt(string Key)
		{
			if (_IndexByKey.ContainsKey(Key) == false)	
				return;

			int nIndex = (int)_IndexByKey[Key];
			// Removing shifts every later item down by one, so the whole key map must be rebuilt.
			_arrData.RemoveAt(nIndex);
			ReIndex();
		}

		public void Clear()
		{
			_arrData.Clear();
			_IndexByKey.Clear();
		}
		
		public bool ContainsKey(string Key)
		{
			return _IndexByKey.ContainsKey(Key);
		}
		
		public int Count
		{
			get{return _arrData.Count;}
		}

		public T this[int Index]
		{
			get{return (T)(_arrData[Index]);}
			// Setting by position replaces the item under its key, so the key map follows.
			set{Replace(((IHashListItem)_arrData[Index]).Key, value);}
		}
	
		public T this[string Key]
		{
			// A missing key gives default(T); setting one throws from the list indexer.
			get{int nIndex = GetIndexByKey(Key); return nIndex < 0 ? default(T) : this[nIndex];}
			set{this[GetIndexByKey(Key)] = value;}
		}

		public IEnumerator<T> GetEnumerator()
		{
            return new EnumeratorBase<T>(_arrData);
		}

		private int GetIndexByKey(string Key)
		{
			if (_IndexByKey.ContainsKey(Key)== false)	
				return -1;
			else
				return (int)_IndexByKey[Key];
		}

		private void ReIndex()
		{
			_IndexByKey.Clear();
			for(int i=0; i < _arrData.Count; i++)
			{
				IHashListItem ch = ((IHashListItem)_arrData[i]);
				_IndexByKey.Add(ch.Key, i);
			}
		}
	}
}
