using System;

namespace DeviceDriver
{
	/// <summary>
	/// Represents an instrument password code.
	/// </summary>
	/// <remarks>
	/// This class is a single instance of string type parameter (6H1800).
	/// </remarks>
	public class CAttrVarValuePassword: CAttrVarValueAsciiString
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">String to be stored in this instance.</param>
		/// <param name="iByteSizeInDevice">Number of bytes the string occupies in device.</param>
		/// <remarks>
		/// This class constructor just calls the base constructor. See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValuePassword(string Value, int iByteSizeInDevice) : base(Value, iByteSizeInDevice) {}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValuePassword(CAttrVarValuePassword src) : base(src)
		{
		}


		/// <summary>
		/// Returns a copy of this attribute value.
		/// </summary>
		/// <returns>Copy.</returns>
		/// <remarks>
		/// This method is normally not called by client code.
		/// </remarks>
		public override CAttr Copy()
		{
			// Creating the copy through this class's own copy constructor keeps its runtime type
			// as CAttrVarValuePassword, even though the declared return type is CAttr. Callers
			// that test or cast the copy's type therefore still see a password value.
			return new CAttrVarValuePassword(this);
		}
	}
}
