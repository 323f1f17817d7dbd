using System.Collections;

namespace Fenlaza.IEngine
{
	/// <summary> Class holding fingerprints in User. 
	/// </summary>
	public sealed class FingerprintCollection : ICollection
	{
		/// <summary>
		/// Holds nothing itself; every member forwards to the owning User, so the view follows its
		/// current contents.
		/// </summary>
		private User Owner;

		internal FingerprintCollection(User owner)
		{
			Owner = owner;
		}

		/// <summary> Indexer.
		/// </summary>
		public Fingerprint this[int index]
		{
			get
			{
				return Owner.GetAt(index);
			}
			set
			{
				Owner.SetAt(index, value);
			}
		}

		/// <summary> Enumerator to access contents of collection. 
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Owner.GetEnumerator();
		}
		#region ICollection Members

		/// <summary> Get count of contents. 
		/// </summary>
		public int Count
		{
			get
			{
				return Owner.Count;
			}
		}

		/// <summary>
		/// The ICollection members cast Owner, so User must implement ICollection or they throw
		/// InvalidCastException.
		/// </summary>
		bool ICollection.IsSynchronized
		{
			get
			{
				return ((ICollection) Owner).IsSynchronized;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return ((ICollection) Owner).SyncRoot;
			}
		}

		void ICollection.CopyTo(System.Array array, int index)
		{
			((ICollection) Owner).CopyTo(array, index);
		}

		#endregion
	}
}
