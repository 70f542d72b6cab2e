using System.Xml.Serialization;
using System.IO;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// Summary description for FileUtils.
	/// </summary>
	public class FileUtils
	{
		public FileUtils()
		{
		}

		/// <summary>
		/// Loads the given text file the data by one single string.
		/// </summary>
		/// <param name="filename">name of the file to open</param>
		/// <returns>resulting text, empty if file does not exit</returns>
		public static string LoadTextFile(string filename)
		{
			string strResult = "";
			// if the file exists
			if(File.Exists(filename))
			{
				// open the file
				TextReader rdFile = File.OpenText(filename);
				string strLine;
				// get all lines
				while((strLine = rdFile.ReadLine()) != null)
				{
					// append to the result
					strResult += strLine;
				}
				rdFile.Close();
			}
			return strResult;
		}
	}
}
