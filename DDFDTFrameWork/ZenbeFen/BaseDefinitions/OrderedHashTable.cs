using System.Collections;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// OrderedHashtable is an implementation of the IDictionary interface.
	/// </summary>
	public class OrderedHashtable : Hashtable, IDictionaryEnumerator
	{

		/// <summary>
		/// Constructs a new, empty ordered hashtable.
		/// </summary>
		public OrderedHashtable():base()
		{
			// Keys are kept here in insertion order; enumeration follows this list, not the hash
			// order.
			_alSortedItems = new ArrayList();
		}

		/// <summary>
		/// Adds an element with the specified key and value into the ordered hashtable.
		/// </summary>
		/// <param name="key">key of the item</param>
		/// <param name="value">value of the item</param>
		public override void Add(object key, object value)
		{
			// The base add runs first so a duplicate key throws before it is recorded, keeping the
			// key list and table in step.
			base.Add(key, value);
			_alSortedItems.Add(key);
		}

		/// <summary>
		/// Gets or sets the value associated with the specified key.
		/// </summary>
		/// <param name="key">key of the item</param>
		public override object this[object key]
		{
			get { return base[key]; }
			set
			{
				// Only new keys are appended, so overwriting a value keeps the key's original
				// position.
				if (!base.ContainsKey(key))
				{
					_alSortedItems.Add(key);
				}
				base[key] = value;
			}
		}

		/// <summary>
		/// Removes the element with the specified key from the ordered hashtable.
		/// </summary>
		/// <param name="key">key of the item to remove</param>
		public override void Remove(object key)
		{
			_alSortedItems.Remove(key);
			base.Remove(key);
		}

		/// <summary>
		/// Removes all elements from the ordered hashtable.
		/// </summary>
		public override void Clear()
		{
			_alSortedItems.Clear();
			base.Clear();
		}

		/// <summary>
		/// Returns an enumerator that allows for iteration through the hashtable.
		/// </summary>
		/// <returns>Enumerator</returns>
		public override IDictionaryEnumerator GetEnumerator()
		{
			// The table is its own enumerator. Each call replaces the shared cursor, so all loops
			// over it share one position.
			_Enumerator = _alSortedItems.GetEnumerator();
			return this;
		}



		/// <summary>
		/// <see cref="System.Collections.IEnumerator.Reset"/>
		/// </summary>
		public void Reset()
		{
			_Enumerator.Reset();
		}

		/// <summary>
		/// Gets the current element in the collection.
		/// </summary>
		public object Current
		{
			get
			{
				_objCurrent = _Enumerator.Current;
				// The value is looked up again on each read, so it reflects the latest assignment.
				return new DictionaryEntry(_objCurrent,this[_objCurrent]);
			}
		}

		/// <summary>
		/// <see cref="System.Collections.IEnumerator.MoveNext"/>
		/// </summary>
		public bool MoveNext()
		{
			bool moved = _Enumerator.MoveNext();
			if (moved)
			{
				// Key, Value and Entry read this cached key.
				_objCurrent = _Enumerator.Current;
			}
			return moved;
		}

		/// <summary>
		/// Gets the key of the current dictionary entry.
		/// </summary>
		public object Key
		{
			get { return _objCurrent; }
		}

		/// <summary>
		/// Gets the value of the current dictionary entry.
		/// </summary>
		public object Value
		{
			get { return this[_objCurrent]; }
		}

		/// <summary>
		/// Gets both, key and value of the current dictionary entry.
		/// The Entry property returns a DictionaryEntry object. Also,
		/// the Key and Value properties return the key and value of the
		/// current dictionary entry, respectively.
		/// </summary>
		public DictionaryEntry Entry
		{
			get { return new DictionaryEntry(_objCurrent,this[_objCurrent]); }
		}

		#region Private variables

		/// <summary>
		/// array list that manages the sorted items
		/// </summary>
		private ArrayList _alSortedItems;
		/// <summary>
		/// Enumerator object
		/// </summary>
		private IEnumerator _Enumerator;
		/// <summary>
		/// current key object
		/// </summary>
		private object _objCurrent;

		#endregion
	}
}
