namespace ZenbeFen.BaseDefinitions
{
	/// <summary>Result holder of an asynchronous operation (implemented by CWAsyncStatus).</summary>
	public interface ICWAsyncStatus
	{
		/// <summary>
		/// Untyped, so callers must cast to the type the operation produces.
		/// </summary>
		object Result { get; set; }
		CWSTATUS Status { get; set; }
		string ErrorInformation { get; set; }
	}
}
