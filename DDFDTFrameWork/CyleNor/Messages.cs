namespace CyleNor
{
	/// <summary>
	/// Texts the communication module shows to the user.
	/// </summary>
	internal static class Messages
	{
		/// <summary>
		/// Constant text, shown to the user exactly as written here.
		/// </summary>
		internal const string CommunicationError = "Communication error";
	}
}
