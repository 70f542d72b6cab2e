using System;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using ZenbeFen.DataPlainFactory;
using ZenbeFen.ApplicationDataInterface;

namespace CyleNor
{
	/// <summary>
	/// Represents a collection of objects
	/// </summary>
    public class CWBaseDataSet
	{
		/// <summary>
		/// Maps each id to its CWGenericDataType; every entry is added together with a NameIndex
		/// entry.
		/// </summary>
		private System.Collections.Hashtable DataSet;
        /// <summary>
        /// Maps an object's Name to its id, so names must be unique across the set.
        /// </summary>
        private System.Collections.Hashtable NameIndex;
		/// <summary>
		/// Last id handed out by the automatic AddObject; starting at 0 makes the first automatic
		/// id 1 if that id is free.
		/// </summary>
		private int Index=0;

		/// <summary>
        /// Initializes a new instance of the <see cref="CWBaseDataSet"/> class.
        /// </summary>
		/// <remarks>
		/// None
		/// </remarks>
		/// <example>
		/// C#
		/// <code>
		/// //Creates a CWBaseDataSet and populates it with some DataType objects.
	    /// using ZenbeFen;
		/// using CyleNor;
		///
		///private void testfunction()
		///{
        ///  	CWBaseDataSet DataSet = new CWBaseDataSet();
		///
		///  	myclass MyClass = new myclass();
		///  	DataType Data = new DataType(1, "MyData", "", 0, MyClass.Callback);
		///
		///  	DataSet.AddObject(1, Data, new ObjectChanged(MyClass.ObjectChanged));
		///  	DataSet.AddObject(2, new DataType(2, "YourData", "", 0, null), new ObjectChanged(MyClass.ObjectChanged));
		///}
		///
		///class myclass
		///{
		///  	public void Callback(int Identifier, string Name, object Value, Status ObjectStatus, long TimeStamp)
		///  	{
		///  	}
		///
		///  	public void ObjectChanged(CWGenericDataType Object)
		///  	{
		///  	}
		///}
		/// </code>
		/// </example>
        public CWBaseDataSet()
		{
			this.DataSet = new System.Collections.Hashtable();
            this.NameIndex = new System.Collections.Hashtable();
		}

        /// <summary>
        /// Returns the live table, so changes made through it are not reflected in NameIndex.
        /// </summary>
        internal System.Collections.Hashtable DataHashTable
        {
            get
            {
                return DataSet;
            }
        }

		/// <summary>
		/// Returns the object with the given index
		/// </summary>
		/// <param name="index">Key of the dataset</param>
		/// <returns>The CWGenericDataType object</returns>
		/// <remarks>
		/// None
		/// </remarks>
		/// <example>
		/// None
		/// </example>
        public CWGenericDataType this[int index]
        {
            get
            {
                // An unknown id yields null instead of throwing.
                return DataSet.Contains(index) ? (CWGenericDataType)DataSet[index] : null;
            }
        }

		/// <summary>
		/// Get the id by the name
		/// </summary>
		/// <param name="Identifier">The identifier (name) of the data</param>
		/// <returns>The id</returns>
		/// <remarks>
		/// None
		/// </remarks>
		/// <example>
		/// None
		/// </example>
        public int GetIdByName(string Identifier)
        {
            // An unknown name yields 0.
            int result = 0;
            if (NameIndex.Contains(Identifier))
                result = (int)NameIndex[Identifier];
            return result;
        }

		/// <summary>
		/// Adds an user defined CWGenericDataType object to this CWBaseDataSet.
		/// </summary>
		/// <param name="NewId">The user defined id of this new object</param>
		/// <param name="data">The object itself</param>
		/// <param name="ChangeCallBack">Specify a callback function which is notified when something is changed, set this to '0' or an empty funcion if you don't have such a function.</param>
		/// <returns>Returns true on success, otherwise false. This operation fails if there is already an object with the same id.</returns>
		/// <remarks>
		/// The programmer has to ensure that a unique valid ID is used. There are no checks included in any of the objects to check if the used ID's are unique.
		/// </remarks>
		/// <example>
		/// The AddObject method belongs to a CWBaseDataSet so in order to add an object, the CWBaseDataSet must be created first
		/// </example>
		public bool AddObject(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			bool result = false;

			// A duplicate id throws, so this method never returns false.
			if (!DataSet.Contains(NewId))
			{
				data.SetID(NewId);
				DataSet.Add(NewId, data);
                // Hashtable.Add throws on a duplicate or null name; the object is then already in
                // DataSet and its id already set.
                NameIndex.Add(data.Name, NewId);
				if (ChangeCallBack!=null)
					data.AddDelegate(ChangeCallBack);     // call if anything has been changed
				result = true;
			}
			else
			{
				string Error = "ID [" + Convert.ToString(NewId, 10) + "] already exists in DataSet";
				throw new System.Exception(Error);
			}

			return result;	
		}

		/// <summary>
		/// Adds an user defined CWGenericDataType object to this CWBaseDataSet.
		/// <seealso cref="CyleNor.CWGenericDataType.SetUserId(int)">SetUserId Method</seealso>
		/// </summary>
		/// <param name="data">The object itself</param>
		/// <param name="ChangeCallBack">Specify a callback function which is notified when something is changed, set this to '0' or an empty funcion if you don't have such a function.</param>
		/// <returns>Returns true on success, otherwise false. This operation fails if there is already an object with the same id.</returns>
		/// <remarks>
		/// If this method is used, the unique must be set in the object itself or it is set to the internal user id.
		/// </remarks>
		/// <example>
		/// The AddObject method belongs to a CWBaseDataSet so in order to add an object, the CWBaseDataSet must be created first
		/// </example>
		public int AddObject(CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			// Skips ids already taken by explicit adds, e.g. with ids 1 and 2 used and Index at 0,
			// the loop stops at 3.
			do
			{
				Index++;
			}
			while(DataSet.Contains(Index));

			int NewIndex = Index;
				data.SetID(NewIndex);
				DataSet.Add(NewIndex, data);
                NameIndex.Add(data.Name, NewIndex);
				if (ChangeCallBack!=null)
					data.AddDelegate(ChangeCallBack);     // call if anything has been changed

			// Index equals NewIndex here.
			return Index;	
		}

		public bool AddInformationPath(int IDSource, int IDTarget, ObjectChanged CalcValue)
		{
			bool result = false;

			// Both ids must differ and already exist; otherwise nothing is registered and false is
			// returned.
			if (IDSource != IDTarget && DataSet.Contains(IDSource) && DataSet.Contains(IDTarget))
			{
				CWGenericDataType Source = (CWGenericDataType)DataSet[IDSource];
				CWGenericDataType Target = (CWGenericDataType)DataSet[IDTarget];

				// Only the source gets the callback, so CalcValue runs when the source changes.
				Source.AddDelegate(CalcValue);     // call if anything has been changed
				result = true;
			}
			return result;	
		}

		/// <summary>
		/// Returns true if an object exists with this identifier in the dataset. This method can be used to determine if an object exists or not.
		/// </summary>
		/// <returns>Returns true if object exists.</returns>
		public bool Contains(int ID)
		{
			// Checks ids only, not names.
			return DataSet.Contains(ID);
		}
	}
}
