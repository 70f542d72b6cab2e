namespace DeviceDriver
{
	/// <summary>
	/// Attribute slots of a TLO (see CTLOvariable, CTLOmenu, CTLOmethod); attribute id = TLO id * 100 + slot.
	/// </summary>
	internal static class AttributeTypes
	{
		internal const short Label = 0;
		internal const short Help = 1;
		/// <summary>
		/// MenuItems and Execute share slot 2, Unit and Style share slot 5; the TLO kind decides
		/// which applies.
		/// </summary>
		internal const short MenuItems = 2;		// menu
		internal const short Execute = 2;		// method
		internal const short Validity = 3;
		internal const short Unit = 5;			// variable
		internal const short Style = 5;			// menu
		internal const short Value = 7;
		internal const short Enums = 8;
	}
}
