using System.Text;

namespace DeviceDriver
{
	public partial class CAttrVarValuePackedAsciiString
	{
		/// <summary>
		/// Unpacks HART packed ASCII: every 3 bytes hold 4 characters of 6 bits; codes 0x00-0x1F stand for 0x40-0x5F ('@', 'A'-'Z' ...),
		/// codes 0x20-0x3F for themselves (space, digits, punctuation).
		/// </summary>
		/// <param name="baPacked">Packed bytes.</param>
		/// <returns>Unpacked string, 4/3 of the packed length.</returns>
		private string UnpackString(byte[] baPacked)
		{
			StringBuilder sb = new StringBuilder((baPacked.Length * _ciUnpackFactor) / _ciUnpackDivisor);
			// A trailing group shorter than 3 bytes is ignored. 0x04 0x20 0xC4 unpacks to "ABCD".
			for (int i = 0; i + _ciUnpackDivisor <= baPacked.Length; i += _ciUnpackDivisor)
			{
				int iBits = (baPacked[i] << 16) | (baPacked[i + 1] << 8) | baPacked[i + 2];
				for (int iShift = 18; iShift >= 0; iShift -= 6)
				{
					int iCode = (iBits >> iShift) & 0x3f;
					// Codes below 0x20 get bit 0x40 set, so 1 becomes 'A'.
					sb.Append((char)(iCode < 0x20 ? iCode | 0x40 : iCode));
				}
			}
			return sb.ToString();
		}
	}
}
