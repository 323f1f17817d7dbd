/*
 * Presents a User's string tags as an IDictionary by forwarding each operation to Wrapper calls on
 * Owner.Data. Each call holds IDKit.GlobalLock for reading, plus the owner's Lock: a read lock for
 * lookups and a write lock for changes. Nothing is cached: Keys, Count, Values, enumeration and
 * CopyTo each build a fresh list at call time. A tag whose string value comes back null is treated
 * as absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenlaza.IEngine
{
	/// <summary> The string tags of a User as a dictionary; every call reads or writes the native user.
	/// </summary>
	internal sealed class TagCollection : IDictionary<string, string>
	{
		private User Owner;

		internal TagCollection(User owner)
		{
			Owner = owner;
		}

		public string this[string key]
		{
			get
			{
				string value;
				// Goes through TryGetValue, so a tag that exists but reads back as null throws
				// KeyNotFoundException like a missing one.
				if (!TryGetValue(key, out value))
					throw new KeyNotFoundException(key);
				return value;
			}
			// Creates or overwrites the tag, whereas Add throws when the name already exists.
			set
			{
				using (IDKit.GlobalLock.Read())
				using (Owner.Lock.Write())
					Wrapper.SetStringTag(Owner.Data, key, value);
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				using (IDKit.GlobalLock.Read())
				using (Owner.Lock.Read())
				{
					// Tags are read by position from 0 to count-1, all inside one lock scope.
					int count = Wrapper.GetTagCount(Owner.Data);
					List<string> keys = new List<string>(count);
					for (int i = 0; i < count; ++i)
						keys.Add(Wrapper.GetTagName(Owner.Data, i));
					return keys;
				}
			}
		}

		public ICollection<string> Values
		{
			get { return ToList().ConvertAll(pair => pair.Value); }
		}

		public int Count
		{
			// Builds the whole key list just to measure it.
			get { return Keys.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(string key, string value)
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Write())
			{
				// Checking first gives the ArgumentException that IDictionary.Add requires for a
				// duplicate key.
				if (Wrapper.HasTag(Owner.Data, key))
					throw new ArgumentException("A tag with this name already exists.", "key");
				Wrapper.SetStringTag(Owner.Data, key, value);
			}
		}

		public void Add(KeyValuePair<string, string> item) { Add(item.Key, item.Value); }

		public void Clear()
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Write())
			{
				// Keys returns a finished list before any tag is cleared, so clearing does not
				// disturb the iteration.
				foreach (string key in Keys)
					Wrapper.ClearTag(Owner.Data, key);
			}
		}

		public bool Contains(KeyValuePair<string, string> item)
		{
			string value;
			// Ordinal string equality, so a pair matches only if its value is identical.
			return TryGetValue(item.Key, out value) && value == item.Value;
		}

		public bool ContainsKey(string key)
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Read())
				return Wrapper.HasTag(Owner.Data, key);
		}

		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex) { ToList().CopyTo(array, arrayIndex); }

		public bool Remove(string key)
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Write())
			{
				if (!Wrapper.HasTag(Owner.Data, key))
					return false;
				Wrapper.ClearTag(Owner.Data, key);
				return true;
			}
		}

		/// <summary>
		/// Removes the tag only when its current value equals item.Value.
		/// </summary>
		public bool Remove(KeyValuePair<string, string> item) { return Contains(item) && Remove(item.Key); }

		public bool TryGetValue(string key, out string value)
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Read())
			{
				// GetStringTag is called only after HasTag confirms the tag exists.
				value = Wrapper.HasTag(Owner.Data, key) ? Wrapper.GetStringTag(Owner.Data, key) : null;
				return value != null;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ToList().GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		private List<KeyValuePair<string, string>> ToList()
		{
			using (IDKit.GlobalLock.Read())
			using (Owner.Lock.Read())
			{
				List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
				foreach (string key in Keys)
					pairs.Add(new KeyValuePair<string, string>(key, Wrapper.GetStringTag(Owner.Data, key)));
				return pairs;
			}
		}
	}
}
