namespace CyleNor
{
	/// <summary>Licence status a DTM shows in its GUI (CWBaseDTM.GetLicenseStatus).</summary>
	public enum enumLicenseStatus { None, License_Online, License_Test, License_Default }
}
