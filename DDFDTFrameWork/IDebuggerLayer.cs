/// <summary>Trace selection asked of a debugger layer (no selection is named by the code).</summary>
public enum eTRACESEL
{
}

/// <summary>Trace sink of the device-driver debugger: text is collected between LockTrace and UnlockTrace.</summary>
public interface IDebuggerLayer
{
	bool isEnabled(eTRACESEL select);
	/// <summary>
	/// Every LockTrace must be paired with UnlockTrace, which writes the collected text.
	/// </summary>
	void LockTrace();
	void UnlockTrace();
	void Trace(string txt);
	void TraceLn(string txt);
}
