/*
 * Writes a plain-text dump of a browsed DTM as the browse callbacks arrive, one line per variable,
 * indented two spaces per menu level, with a header for each menu. FoundRootMenus must run before
 * any level-0 ExitMenu, because progress is computed per finished root menu. Release must be
 * called to close the file.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using CyleNor;

namespace DDFDTFrameWork
{
	/// <summary>
	/// </summary>
	[ComVisible(false)]
	public class TextExport: IBrowseModuleEvents
	{
		private StreamWriter	_streamWriter;
		private int				_nMenusDone = 0;

		private int				_nRootMenus;
		private int				_iCurrentLevel = 0;
		private string			_strPrefix = "";

		private CWBaseDTM		_DTMModule;

		public TextExport(string strFileName, CWBaseDTM DTMModule)
		{
			_streamWriter = File.CreateText(strFileName);
			_DTMModule = DTMModule;
		}

		public void Release()
		{
			_streamWriter.Close();
			_streamWriter = null;
		}

		#region IBrowseModuleEvents Members
		
		public void BeginBrowsing()
		{
			_DTMModule.Events.OnProgress("Export ...", 0, true);
		}
		public void FoundRootMenus(string[] strRootMenus)
		{
			_nRootMenus = strRootMenus.Length;
		}

		public void FoundVariable(string strVarId, string strVarLabel, string strVarDescription, string strValue, string strUnit)
		{
			_streamWriter.WriteLine(_strPrefix + strVarLabel + ": " + strValue + " " + strUnit);
		}

		/// <summary>
		/// The header is written with the previous prefix, before the new level's indentation is
		/// built.
		/// </summary>
		public void EnterMenu(string strMenuId, string strMenuName, int iLevel)
		{
			_streamWriter.WriteLine(_strPrefix + "--- " + strMenuName + "---");
			_strPrefix = "";
			for (int i = 0; i < iLevel; i++)
			{
				_strPrefix += "  ";
			}
			_iCurrentLevel = iLevel;
		}

		public void FoundMethod(string strMethodId, string strMethodLabel, string strMethodDescription)
		{
		}
		
		public void EndBrowsing()
		{
			_DTMModule.Events.OnProgress("Export ...", 100, false);			
		}

		#endregion

		public void ExitMenu(string strMenuId, string strMenuName, int iLevel) {
			_strPrefix = "";
			for (int i = 0; i < iLevel - 1; i++) {
				_strPrefix += "  ";
			}
			_streamWriter.WriteLine("  ");
			_iCurrentLevel = iLevel - 1;
			if (iLevel == 0) {
				_nMenusDone++;
				// Progress is the integer share of finished root menus. For example, with 3 roots,
				// the first exit gives 1*100/3 = 33. If _nRootMenus is still 0, this divides by
				// zero and throws.
				_DTMModule.Events.OnProgress("Export ...", Convert.ToInt16(_nMenusDone * 100 / _nRootMenus), true);
			}
		}
	}
}
