/*
 * Describes a device command: its number, the ids of the variables it writes and reads, and the
 * response codes it can return. CCmdIndexed adds a 16-bit index. The variables are reduced to
 * their TloId at construction, so the command keeps ids rather than variable objects.
 */
using System;

namespace DeviceDriver
{
	/// <summary>
	/// this structure describes the dependencies of commands
	/// </summary>
	public class CCmd
	{
		UInt16 _uiCmdNbr;
		Int16[] _aVarIdsWrite = null;
		Int16[] _aVarIdsRead = null;
		DeviceDriver.CResponseCode[] _aResponseCodeList = null;

		public CCmd(UInt16 uiCmdNbr,
					DeviceDriver.CTLOvariable[] aVarWrite,
					DeviceDriver.CTLOvariable[] aVarRead,
					params DeviceDriver.CResponseCode[] rspCodeList)
		{
			_uiCmdNbr = uiCmdNbr;
            // A null array leaves the id list null rather than empty, so WriteVarIds and
            // ReadVarIds can return null.
            if (aVarWrite != null)
            {
                _aVarIdsWrite = new Int16[aVarWrite.Length];
                for (int i = 0; i < _aVarIdsWrite.Length; i++)
                {
                    // Each element must be non-null; only its TloId is kept.
                    _aVarIdsWrite[i] = aVarWrite[i].TloId;
                }
            }

            if (aVarRead != null)
            {
                _aVarIdsRead = new Int16[aVarRead.Length];
                for (int i = 0; i < _aVarIdsRead.Length; i++)
                {
                    _aVarIdsRead[i] = aVarRead[i].TloId;
                }
            }

			// The params array is stored as given. Passing no codes gives an empty array, while an
			// explicit null stays null.
			_aResponseCodeList = rspCodeList;
		}

		public Int16[] WriteVarIds
		{
			// Returns the internal array itself, so changes made by a caller alter the command.
			get { return _aVarIdsWrite; }
		}
		public Int16[] ReadVarIds
		{
			get { return _aVarIdsRead;  }
		}
		public DeviceDriver.CResponseCode[] ResponseCodes
		{
			get { return _aResponseCodeList; }
		}
		public UInt16 CmdNbr
		{
			get { return _uiCmdNbr; }
		}
		
	}

	//---------------------------------------------------------------------------------------
	// indexed command
	//---------------------------------------------------------------------------------------
	public class CCmdIndexed : DeviceDriver.CCmd
	{
		UInt16 _uiIndex;
        public const Int32 _ciIndexSize = 2;

		public CCmdIndexed(UInt16 uiCmdNbr,
						   UInt16 uiIndex, 
						   DeviceDriver.CTLOvariable[] aVarWrite,
						   DeviceDriver.CTLOvariable[] aVarRead,
						   DeviceDriver.CResponseCode[] rspCodeList )
			:base(uiCmdNbr,aVarWrite, aVarRead, rspCodeList)
		{
			_uiIndex = uiIndex;
		}
		public UInt16 Index
		{
			get { return _uiIndex; }
		}
	}
}
