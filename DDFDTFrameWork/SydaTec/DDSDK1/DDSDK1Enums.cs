namespace SydaTec.DDSDK1
{
	/// <summary>Kind of an entry in the combined edit/display item list (third column).</summary>
	public enum DisplayType { eEditable = 0, eDisplay = 1 }

	/// <summary>Handling bits reported by the handling observer.</summary>
	[System.Flags]
	public enum handlingAttributes { eUserHandelingEnabled = 1, eServiceHandelingEnabled = 2 }
}
