using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.BZip2;

using System.Security.Cryptography;
using System.Runtime.InteropServices;

using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// Zusammenfassung für BaseFunctions.
	/// </summary>
	public class BaseFunctions
	{
		#region definitions
		/// <summary>
		/// string to do the byte to packed-ASCII translation like in table A.5 of the Profibus base specification with one additional first element ('@' == 0x00)
		/// </summary>
		private const string pckASCII_tab = "@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ !\"#$%&'()*+,-./0123456789:;<=>?";
		#endregion
		#region Static of the base functions

		/// <summary>
		/// Returns IntPtr.Zero when no window matches. A null class name or title matches any.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(String className, String title);

		/// <summary>
		/// When either file cannot be opened, this returns false and leaves docXml unchanged. On a
		/// validation failure docXml already holds a new, partly loaded document. Exceptions are
		/// traced only when Tracer is given.
		/// </summary>
		public static bool ReadAndValidateXML(string strFileName, string strSchemaName, ref XmlDocument docXml, CWTracer Tracer)
		{
			// all right so far
			bool bOK = true;
			// variables to access to the xml data
			XmlValidatingReader xmlReader;
			FileStream xmlFile = null;
			FileStream xmlSchema = null;
			// open the endpoints schema file
			try
			{
				// The schema is opened first, and both files must open before any parsing starts.
				xmlSchema = File.OpenRead(strSchemaName);
				xmlFile = File.OpenRead(strFileName);
			}
			catch(Exception ex)
			{
				// set the status
				bOK = false;
				// log exception
				if(Tracer != null)
				{
					Tracer.Exception(TRACE_MODULE.COMMUNICATION , "ReadAndValidateXML: OpenRead failed for " + strFileName, ex);
				}
			}
			// did we get the schema from the file
			if (bOK)
			{
				// The reader reads from the open stream, so xmlFile must stay open until Load
				// ends. It is closed only afterwards.
				xmlReader = new XmlValidatingReader(xmlFile, XmlNodeType.Element, null);
				try
				{
					// load the schema from the schema file
					XmlSchema schema = XmlSchema.Read(xmlSchema, null);
					// add the schema to the reader
					xmlReader.Schemas.Add(schema);
					// and validation type
					xmlReader.ValidationType = ValidationType.Schema;
					// do not resolve external resources
					xmlReader.XmlResolver = null;
					// load the endpoints from the xml file
					// response data
					docXml = new XmlDocument();
					// Load pulls the whole document through the validating reader, so a schema
					// violation surfaces here as an exception.
					docXml.Load(xmlReader);
				}
				catch(Exception ex)
				{
					// set main status
					bOK = false;
					if(Tracer != null)
					{
						Tracer.Exception(TRACE_MODULE.COMMUNICATION , "ReadAndValidateXML: validation failed for " + strFileName, ex);
					}
				}
				// close the files
				xmlFile.Close();
				xmlSchema.Close();
			}
			// overall status
			return bOK;
		}

		/// <summary>
		/// The parsed document is discarded; only the result counts.
		/// </summary>
		public static bool ValidateXMLDoc(string strXmlDoc, XmlSchema xmlSchema)
		{
			XmlDocument xmlDoc = null;

			return ValidateXMLDoc(strXmlDoc, xmlSchema, out xmlDoc);
		}

		/// <summary>
		/// strXmlDoc is the XML text itself, parsed as an element fragment, not a file name. Any
		/// exception yields false with xmlDoc set to null.
		/// </summary>
		public static bool ValidateXMLDoc(string strXmlDoc, XmlSchema xmlSchema, out XmlDocument xmlDoc)
		{
			// all right so far
			bool bOK = false;
			// variables to access to the xml data
			XmlValidatingReader xmlReader;
			// open the endpoints schema file
			try
			{
				xmlReader = new XmlValidatingReader(strXmlDoc, XmlNodeType.Element, null);
				// add the schema to the reader
				xmlReader.Schemas.Add(xmlSchema);
				// and validation type
				xmlReader.ValidationType = ValidationType.Schema;
				// do not resolve external resources
				xmlReader.XmlResolver = null;
				// load the endpoints from the xml file
				// response data
				xmlDoc = new XmlDocument();
				// load and validate the xml document
				xmlDoc.Load(xmlReader);
				bOK = true;
			}
			catch
			{
				// set the status
				xmlDoc = null;
				bOK = false;
			}
			return bOK;
		}

		/// <summary>
		///	creates an valid xml-text of the input string.
		/// </summary>
		/// <param name="text">the input text to convert</param>
		/// <returns>converted text</returns>
		public static string EscapeForXMLAttributeValue(string text)
		{
			string strResult = string.Empty;
			if (text != null)
			{
				// double length due possibly inserted escape sequences
				StringBuilder sb = new StringBuilder(2 * text.Length);
				for (int nIdx = 0; nIdx < text.Length; ++nIdx)
				{
					int currentChar = text[nIdx];
					// Every escaped character (" & ' / < = >) has a code of at most 62. Codes 63
					// to 127 pass unchanged, and only the lower range needs the switch.
					if (currentChar > 62)
					{
						if (currentChar > 127)
						{
							// Above 127 the code becomes a decimal reference: 'é' (233) gives
							// "&#233;".
							sb.Append("&#" + currentChar.ToString() + ";");
						}
						else
						{
							sb.Append(text[nIdx]);
						}
					}
					else
					{
						if (currentChar >= 32)
						{
							switch (currentChar)
							{
								case (int)('\"'):
									sb.Append(@"&quot;");
									break;
								case (int)('&'):
									sb.Append(@"&amp;");
									break;
								case (int)('\''):
									sb.Append(@"&apos;");
									break;
								case (int)('<'):
									sb.Append(@"&lt;");
									break;
								case (int)('>'):
									sb.Append(@"&gt;");
									break;
								case (int)('/'):
									sb.Append(@"&#47;");
									break;
								case (int)('='):
									sb.Append(@"&#61;");
									break;
								default:
									sb.Append(text[nIdx]);
									break;
							}
						}
						else
						{
							// Control characters below 32, tab and line breaks included, become a
							// space.
							sb.Append(" ");
						}
					}
				}
				strResult = sb.ToString();
			}
			return strResult;
		}

		/// <summary>
		/// Retrieves the category ID for a specific FDT category as defined by BUSCATEGORIES
		/// </summary>
		/// <param name="Category"></param>
		/// <returns></returns>
		public static string GetCategoryGUID(BUSCATEGORIES Category)
		{
			// An unlisted category returns "", and GetCategoryDescription does the same.
			string strCategory = "";

			switch (Category)
			{
				case BUSCATEGORIES.FDT_DTM:
					strCategory = "036D1490-387B-11D4-86E1-00E0987270B9"; //CATID_FDT_DTM;
					break;
				case BUSCATEGORIES.FDT_DEVICE:
					strCategory = "036D1491-387B-11D4-86E1-00E0987270B9"; //CATID_FDT_DEVICE;
					break;
				case BUSCATEGORIES.FDT_MODULE:
					strCategory = "036D1492-387B-11D4-86E1-00E0987270B9";//CATID_FDT_MODULE;
					break;
				case BUSCATEGORIES.FDT_CHANNEL:
					strCategory = "036D1493-387B-11D4-86E1-00E0987270B9";//CATID_FDT_CHANNEL;
					break;
				case BUSCATEGORIES.FDT_COMMUNICATION:
					strCategory = "036D1494-387B-11D4-86E1-00E0987270B9";//CATID_FDT_COMMUNICATION;
					break;
				case BUSCATEGORIES.FDT_PRESENTATIONCONTROL:
					strCategory = "036D1495-387B-11D4-86E1-00E0987270B9";//CATID_FDT_PRESENTATIONCONTROL;
					break;
				case BUSCATEGORIES.FDT_PRESENTATION:
					strCategory = "036D1496-387B-11D4-86E1-00E0987270B9";//CATID_FDT_PRESENTATION;
					break;
				case BUSCATEGORIES.FDT_PROFIBUS_DPV0:
					strCategory = "036D1497-387B-11D4-86E1-00E0987270B9";//CATID_FDT_PROFIBUS_DPV0;
					break;
				case BUSCATEGORIES.FDT_HART:
					strCategory = "036D1498-387B-11D4-86E1-00E0987270B9";//CATID_FDT_HART;
					break;
				case BUSCATEGORIES.FDT_PROFIBUS_DPV1:
					strCategory = "036D1499-387B-11D4-86E1-00E0987270B9";//CATID_FDT_PROFIBUS_DPV1;
					break;
				case BUSCATEGORIES.FDT_FF_H1:
					strCategory = "036D1691-387B-11D4-86E1-00E0987270B9";//CATID_FDT_FF_H1;
					break;
				case BUSCATEGORIES.FDT_FF_HSE:
					strCategory = "036D1692-387B-11D4-86E1-00E0987270B9";//CATID_FDT_FF_HSE;
					break;
				case BUSCATEGORIES.FDT_FF_STDBLOCK:
					strCategory = "036D1693-387B-11D4-86E1-00E0987270B9";//CATID_FDT_FF_STDBLOCK;
					break;
			}

			return (strCategory);
		}

		public static string GetCategoryDescription(BUSCATEGORIES Category)
		{
			string strCategory = "";

			switch (Category)
			{
				case BUSCATEGORIES.FDT_DTM:
					strCategory = "CATID_FDT_DTM";
					break;
				case BUSCATEGORIES.FDT_DEVICE:
					strCategory = "CATID_FDT_DEVICE";
					break;
				case BUSCATEGORIES.FDT_MODULE:
					strCategory = "CATID_FDT_MODULE";
					break;
				case BUSCATEGORIES.FDT_CHANNEL:
					strCategory = "CATID_FDT_CHANNEL";
					break;
				case BUSCATEGORIES.FDT_COMMUNICATION:
					strCategory = "CATID_FDT_COMMUNICATION";
					break;
				case BUSCATEGORIES.FDT_PRESENTATIONCONTROL:
					strCategory = "CATID_FDT_PRESENTATIONCONTROL";
					break;
				case BUSCATEGORIES.FDT_PRESENTATION:
					strCategory = "CATID_FDT_PRESENTATION";
					break;
				case BUSCATEGORIES.FDT_PROFIBUS_DPV0:
					strCategory = "PROFIBUS_DPV0";
					break;
				case BUSCATEGORIES.FDT_HART:
					strCategory = "HART";
					break;
				case BUSCATEGORIES.FDT_PROFIBUS_DPV1:
					strCategory = "PROFIBUS_DPV1";
					break;
				case BUSCATEGORIES.FDT_FF_H1:
					strCategory = "FF H1";
					break;
				case BUSCATEGORIES.FDT_FF_HSE:
					strCategory = "FF HSE";
					break;
				case BUSCATEGORIES.FDT_FF_STDBLOCK:
					strCategory = "FF Standard Block";
					break;
			}

			return (strCategory);
		}

		/// <summary>
		/// Convert an array of bytes to a string of hexadecimal characters.
		/// </summary>
		/// <param name="ByteArray">Byte array to convert.</param>
		/// <returns>Returns the converted string or an empty string if the array is null.</returns>
		public static string ConvertByteArrayToString(byte[] ByteArray)
		{
			//create a string builder with twice the capacity of the original array.
			StringBuilder sb = new StringBuilder(ByteArray != null ? ByteArray.Length * 2 : 0);
			if (ByteArray != null)
			{
				// Each byte gives two lower-case hex digits: 0x0A gives "0a", so the result is
				// twice the input length. A null array gives "".
				foreach (byte b in ByteArray)
				{
					//Convert.ToString generates hexadecimal string for radix 16 that does not
					//include leading zeros.
					sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
				}
			}
			return sb.ToString();
		}

		public static string ConvertByteToString(byte byData)
		{
			//Convert.ToString generates hexadecimal string for radix 16 that does not
			//include leading zeros.
			return Convert.ToString(byData, 16).PadLeft(2, '0');
		}

		/// <summary>
		/// Convert a string of hexadecimal characters to an array of bytes.
		/// </summary>
		/// <param name="str">String of hexadecimal characters.</param>
		/// <returns>Returns the byte array or null upon error.</returns>
		public static byte[] ConvertStringToByteArray(string str)
		{
			byte[] ByteArray = null;
			int length = 0;
			if (str != null)
			{
				length = str.Length;
				// An odd length returns null and an empty string returns an empty array. A non-hex
				// pair makes Convert.ToByte throw FormatException. For example, "0aFF" gives
				// {0x0A, 0xFF}.
				if (length >= 0 && (length % 2) == 0)
				{
					length = length >> 1;	//Divide by 2
					ByteArray = new byte[length];
					for (int idx = 0; idx < length; ++idx)
					{
						ByteArray[idx] = Convert.ToByte(str.Substring(idx * 2, 2), 16);
					}
				}
			}
			return ByteArray;
		}

		/// <summary>
		/// Function to convert an array of UINT16 into an array of bytes.
		/// </summary>
		/// <param name="wordArray">UInt16 array to convert.</param>
		/// <returns>byte array.</returns>
		public static byte[] ConvertUInt16ArrayToByteArray(UInt16[] wordArray)
		{
			byte[] data = null;
			// The high byte comes first: 0x1234 gives 0x12, then 0x34.
			if (wordArray != null)
			{
				//allocate memory
				data = new byte[wordArray.Length * 2];
				//convert
				for (int idx = 0; idx < wordArray.Length; ++idx)
				{
					//extract high byte
					data[idx * 2] = (byte)(wordArray[idx] >> 8);
					//extract low byte
					data[(idx * 2) + 1] = (byte)(wordArray[idx] & 0xff);
				}
			}
			return data;
		}

		/// <summary>
		/// Function to revert a string.
		/// </summary>
		/// <param name="strSource">source string</param>
		/// <param name="strTarget">target string</param>
		public static void ReverseString(string strSource, ref string strTarget)
		{
			// Characters are appended to whatever strTarget already holds: source "abc" with
			// target "x" gives "xcba".
			int nIndex = strSource.Length;
			for (int nCount = 1; nCount <= nIndex; nCount++)
			{
				strTarget = strTarget + strSource[nIndex - nCount];
			}
		}

		/// <summary>
		/// Function to decode an array of packed ASCII characters given in the byte array into a 'normal' ASCII string.
		/// </summary>
		/// <param name="bPackedASCII">byte array with packed ASCII characters</param>
		/// <returns>resulting ASCII string</returns>
		public static string ConvertPackedASCIIToString(byte[] bPackedASCII)
		{
			string strASCII = "";
			int nChar = 0;

			// calculate the number of chunks (composites of four characters) out of the number of bytes that should be represented
			// the first term handles count of bytes that can be embedded to one complete chunk (4bytes <-> 3 chunks)
			// the second term handles the number of bytes that makes chunks, which are not fully embedded
			int nChunks = ((bPackedASCII.Length / 3) * 4) + (bPackedASCII.Length % 3);

			// Every 3 bytes yield 4 six-bit codes, each 0 to 63, which index the 64-character
			// pckASCII_tab. The character is appended in the increment step, after the switch has
			// set nChar. For example, 6 bytes give 8 characters.
			for (int i = 0; i < nChunks; i++, strASCII += pckASCII_tab[nChar])
			{
				// examine one byte of the input stream
				int nByte = (i / 4) * 3;
				// and translate by masking, shifting and mapping
				switch (i % 4)
				{
					case 0:
						nChar = (bPackedASCII[nByte] & 0xfc) >> 2;
						break;
					case 1:
						nChar = ((bPackedASCII[nByte] & 0x03) << 4) + ((bPackedASCII[nByte + 1] & 0xf0) >> 4);
						break;
					case 2:
						nChar = ((bPackedASCII[nByte + 1] & 0x0f) << 2) + ((bPackedASCII[nByte + 2] & 0xc0) >> 6);
						break;
					case 3:
						nChar = (bPackedASCII[nByte + 2] & 0x3f);
						break;
					default:
						break;
				}
			}
			return strASCII;
		}

		/// <summary>
		/// Function to revert a byte array.
		/// </summary>
		/// <param name="ByteArray">byte array to invert</param>
		public static void ReverseByteArray(byte[] ByteArray)
		{
			ReverseByteArray(ByteArray, 0, -1);
		}

		/// <summary>
		/// Function to revert a byte array.
		/// </summary>
		/// <param name="ByteArray">byte array to invert</param>
		/// <param name="iStart">start position</param>
		public static void ReverseByteArray(byte[] ByteArray, int iStart)
		{
			ReverseByteArray(ByteArray, iStart, -1);
		}

		/// <summary>
		/// Function to revert a byte array.
		/// </summary>
		/// <param name="ByteArray">byte array to invert</param>
		/// <param name="iStart">start position</param>
		/// <param name="nCount">byte count</param>
		public static void ReverseByteArray(byte[] ByteArray, int iStart, int nCount)
		{
			// argument check
			if ((iStart < 0) || (iStart >= ByteArray.Length))
			{
				// A start outside the array falls back to 0 instead of throwing.
				iStart = 0;
			}
			byte bTmp;
			// determine byte array length to revert
			int nLength;
			// A negative count, or one that runs past the end, reverses to the end. With length 6
			// and iStart 2, nCount 3 reverses bytes 2 to 4, while nCount 10 reverses bytes 2 to 5.
			if ((nCount < 0) || (ByteArray.Length < (iStart + nCount)))
			{
				nLength = ByteArray.Length - iStart;
			}
			else
			{
				nLength = nCount;
			}
			for (int i = 0; i < nLength / 2; i++)
			{
				// swap bytes within the byte array
				bTmp = ByteArray[i + iStart];
				ByteArray[i + iStart] = ByteArray[nLength - 1 - i + iStart];
				ByteArray[nLength - 1 - i + iStart] = bTmp;
			}
		}
		public static bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node, string DefaultAlias)
		{
			bool bDataTypeSchema = false;
			bool bXmlns = false;
			// An empty alias is replaced by "x".
			if(DefaultAlias == "")
			{
				DefaultAlias = "x";
			}
			// search for xmlns definitions in the document root
			foreach(XmlAttribute attribute in node.Attributes)
			{
				if(attribute.Prefix == "xmlns")
				{
					// do we have FDTDataTypes
					if(attribute.LocalName == "fdt")
					{
						bDataTypeSchema = true;
					}
					nsMgr.AddNamespace(attribute.LocalName, attribute.Value);
				}
				else if (attribute.LocalName == "xmlns")
				{
					// XPath 1.0 has no default namespace, so the document's default xmlns is bound
					// to the alias for queries such as "x:Item".
					bXmlns = true;
					// add the default alias to the namespace manager
					nsMgr.AddNamespace(DefaultAlias, attribute.Value);
				}
			}
			// fdt is bound here only when the node did not declare it, so a document's own fdt URI
			// is kept.
			if(!bDataTypeSchema)
			{
				nsMgr.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
			}
			if(!bXmlns)
			{
				// Default NS is nothing
				nsMgr.AddNamespace("x", "");
			}
			// This always returns true.
			return true;
		}
		public static bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node)
		{
			return InitializeXMLNSManager(ref nsMgr, node, "x");
		}

		public static string CreateNewGuid()
		{
			// The result is the hyphenated 36-character form in lower case, without braces.
			return (System.Guid.NewGuid().ToString().ToLower());
		}

		/// <summary>
		/// Function to compress the given byte array with the BZip2 algorithm.
		/// </summary>
		/// <param name="byData">byte data</param>
		/// <returns>byte data</returns>
		public static byte[] CompressData(byte[] byData)
		{
			MemoryStream Memory_Stream = new MemoryStream();
			BZip2OutputStream bzipStream = new BZip2OutputStream(Memory_Stream);
			bzipStream.Write(byData, 0, byData.Length);
			// Close flushes the final BZip2 block into Memory_Stream, and ToArray still works on
			// the closed MemoryStream, so this order must stay.
			bzipStream.Close();
			return Memory_Stream.ToArray();
		}

		/// <summary>
		/// Function to decompress the given byte array with the BZip2 algorithm.
		/// </summary>
		/// <param name="byData">byte data</param>
		/// <param name="iTargetSize">target byte count</param>
		/// <returns>byte data</returns>
		public static byte[] DecompressData(byte[] byData, int iTargetSize)
		{
			MemoryStream Memory_Stream = new MemoryStream(byData, false);
			BZip2InputStream bzipStream = new BZip2InputStream(Memory_Stream);
			// The returned buffer is always iTargetSize bytes long, so iTargetSize must be the
			// uncompressed length.
			byte[] Buffer = new byte[iTargetSize];
			bzipStream.Read(Buffer, 0, iTargetSize);
			return Buffer;
		}
		#endregion
	}
}
