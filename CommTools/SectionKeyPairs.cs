/*
 * Maps section names to KeyValuePairs sets in a dictionary whose keys ignore case. Most members
 * hand straight through to the inner dictionary. Reading a missing section through the indexer
 * creates and stores an empty one, so even a read can grow Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CommTools
{
	public class SectionKeyPairs : IDictionary<string, KeyValuePairs>
	{
		/// <summary>
		/// 存放key-value的結構
		/// </summary>
		protected Dictionary<string, KeyValuePairs> _dic;

		public virtual int Count => _dic.Count;

		public virtual bool IsReadOnly => false;

		public virtual ICollection<string> Keys => _dic.Keys;

		public virtual ICollection<KeyValuePairs> Values => _dic.Values;


		/// <summary>
		/// 建構式
		/// </summary>
		public SectionKeyPairs()
		{
			// OrdinalIgnoreCase makes "Main" and "MAIN" the same section for lookup, Add, Remove
			// and the indexer.
			_dic = new Dictionary<string, KeyValuePairs>(StringComparer.OrdinalIgnoreCase);
		}


		public virtual KeyValuePairs this[string sectionName]
		{
			get
			{
				// A missing section is added as a new empty KeyValuePairs and returned, so callers
				// can write into it without adding it first.
				if (!_dic.ContainsKey(sectionName))
					return _dic[sectionName] = new KeyValuePairs();
				return _dic[sectionName];
			}
			// Assignment replaces an existing section or adds a new one, without throwing on
			// duplicates.
			set => _dic[sectionName] = value;
		}

		public virtual void Add(string key, KeyValuePairs value)
		{
			// Unlike the indexer setter, this throws ArgumentException when the name exists
			// already, including one differing only in case.
			_dic.Add(key, value);
		}

		public virtual void Add(KeyValuePair<string, KeyValuePairs> keyValuePair)
		{
			_dic.Add(keyValuePair.Key, keyValuePair.Value);
		}

		public virtual void Clear()
		{
			_dic.Clear();
		}

		public virtual bool Contains(string sectionName)
		{
			return _dic.ContainsKey(sectionName);
		}

		public virtual bool Contains(KeyValuePair<string, KeyValuePairs> pair)
		{
			foreach (KeyValuePair<string, KeyValuePairs> p in (this))
			{
				// Keys are compared with the string == operator, which is exact and
				// case-sensitive, and values with ==; the pair must match both.
				if (p.Key == pair.Key && p.Value == pair.Value)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool ContainsKey(string sectionName)
		{
			return _dic.ContainsKey(sectionName);
		}

		public virtual void CopyTo(KeyValuePair<string, KeyValuePairs>[] keyValuePairs, int index)
		{
			((ICollection<KeyValuePair<string, KeyValuePairs>>)_dic).CopyTo(keyValuePairs, index);
		}

		public override bool Equals(object obj)
		{
			if (obj is SectionKeyPairs)
			{
				// Dictionary does not override Equals, so this is reference equality: true only
				// when both wrap the very same inner dictionary.
				return _dic.Equals((obj as SectionKeyPairs)._dic);
			}
			else if (obj is Dictionary<string, KeyValuePairs>)
			{
				return _dic.Equals((obj as Dictionary<string, KeyValuePairs>));
			}
			else if (obj is Dictionary<string, Dictionary<string, string>>)
			{
				return _dic.Equals((obj as Dictionary<string, Dictionary<string, string>>));
			}
			return false;
		}

		IEnumerator<KeyValuePair<string, KeyValuePairs>> IEnumerable<KeyValuePair<string, KeyValuePairs>>.GetEnumerator()
		{
			return _dic.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _dic.GetEnumerator();
		}

		public override int GetHashCode()
		{
			// The hash comes from the inner dictionary's reference, matching the reference-based
			// Equals above.
			return _dic.GetHashCode();
		}

		public virtual bool Remove(string sectionName)
		{
			return _dic.Remove(sectionName);
		}

		public virtual bool Remove(KeyValuePair<string, KeyValuePairs> keyValuePair)
		{
			// The stored value must equal the given one by == before the section is removed;
			// otherwise nothing changes and false is returned.
			if (_dic.ContainsKey(keyValuePair.Key) && _dic[keyValuePair.Key] == keyValuePair.Value)
			{
				return Remove(keyValuePair.Key);
			}
			return false;
		}

		public override string ToString()
		{
			// Dictionary does not override ToString, so this returns its type name, not its
			// contents.
			return _dic.ToString();
		}

		public virtual bool TryGetValue(string sectionName, out KeyValuePairs keyValuePairs)
		{
			keyValuePairs = null;

			if (_dic.ContainsKey(sectionName))
			{
				// The key was just found, so the indexer returns the stored section and does not
				// create one.
				keyValuePairs = this[sectionName];

				return true;
			}

			return false;
		}
	}

}
