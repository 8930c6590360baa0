/*
 * Wraps a case-insensitive Dictionary as the section type of IniTable and adds a KeepEmptySection
 * flag. Its indexer trims keys and returns an empty string for a missing key. Add, ContainsKey,
 * Remove and TryGetValue pass keys on untrimmed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CommTools
{
	public class KeyValuePairs : IDictionary<string, string>
	{
		protected Dictionary<string, string> _dic;

		/// <summary>
		/// Set by IniTable when a header is read, so the section stays valid and is written even
		/// with no keys.
		/// </summary>
		public bool KeepEmptySection = false;

		public KeyValuePairs()
		{
			this._dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public virtual int Count { get { return this._dic.Count; } }

		public virtual bool IsReadOnly { get { return false; } }

		public virtual ICollection<string> Keys { get { return this._dic.Keys; } }

		public virtual ICollection<string> Values { get { return this._dic.Values; } }

		/// <summary>
		/// this[" Label "] and this["label"] both reach key "Label". The setter adds or overwrites,
		/// while Add throws on an existing key.
		/// </summary>
		public virtual string this[string keyName]
		{
			get
			{
				keyName = keyName.Trim();
				return this._dic.ContainsKey(keyName) ? this._dic[keyName] : string.Empty;
			}
			set
			{
				keyName = keyName.Trim();
				this._dic[keyName] = value;
			}
		}

		public virtual void Add(string key, string value)
		{
			this._dic.Add(key, value);
		}

		public virtual void Add(KeyValuePair<string, string> keyValuePair)
		{
			this._dic.Add(keyValuePair.Key, keyValuePair.Value);
		}

		public virtual void Clear()
		{
			this._dic.Clear();
		}

		public virtual bool Contains(string key)
		{
			return this._dic.ContainsKey(key);
		}

		/// <summary>
		/// Keys match case-insensitively, values only exactly.
		/// </summary>
		public virtual bool Contains(KeyValuePair<string, string> pair)
		{
			foreach(var item in this)
			{
				if(string.Equals(item.Key, pair.Key, StringComparison.OrdinalIgnoreCase) && item.Value == pair.Value)
				{
					return true;
				}
			}

			return false;
		}

		public virtual bool ContainsKey(string keyName)
		{
			return this._dic.ContainsKey(keyName);
		}

		public virtual void CopyTo(KeyValuePair<string, string>[] keyValuePairs, int index)
		{
			((ICollection<KeyValuePair<string, string>>)this._dic).CopyTo(keyValuePairs, index);
		}

		/// <summary>
		/// Dictionary's Equals is reference equality, so two instances with equal contents but
		/// separate dictionaries are not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is KeyValuePairs)
			{
				// my object
				return this._dic.Equals((obj as KeyValuePairs)._dic);
			}
			else if(obj is Dictionary<string, string>)
			{
				// .net object
				return this._dic.Equals(obj as Dictionary<string, string>);
			}
			
			// unknown type
			return false;
		}

		IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
		{
			return this._dic.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this._dic.GetEnumerator();
		}

		public override int GetHashCode()
		{
			return this._dic.GetHashCode();
		}

		public virtual bool Remove(string keyName)
		{
			return this._dic.Remove(keyName);
		}

		public virtual bool Remove(KeyValuePair<string, string> keyValuePair)
		{
			// Removes the key only when its stored value equals the given one; && skips Remove
			// otherwise.
			return this._dic.ContainsKey(keyValuePair.Key) && this._dic[keyValuePair.Key] == keyValuePair.Value && this.Remove(keyValuePair.Key);
		}

		public override string ToString()
		{
			// Gives the dictionary type's name, not its contents.
			return this._dic.ToString();
		}

		/// <summary>
		/// value is null, not the indexer's empty string, when the key is missing.
		/// </summary>
		public bool TryGetValue(string keyName, out string value)
		{
			value = null;
			if(this.ContainsKey(keyName))
			{
				value = this._dic[keyName];
				return true;
			}

			return false;
		}
	}
}
