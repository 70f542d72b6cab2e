/*
 * Declares a node type holding a lookup key, a TLO id, an attribute type id, a next node and a
 * static head; ShowData prints both ids.
 */
using System;
using DeviceDriverAccess;
using SDKTYPELIBLib;
using Types;

namespace DeviceDriver
{
	internal class CAttributeIDTable
	{
		private tAttributeId _eLookupKey;
		private short _sTLOId;
		private short _sAttributeTypeId;
		private CAttributeIDTable _pNext;
		private static CAttributeIDTable Head;
		public void ShowData()
		{
			Console.WriteLine("TLO {0}", _sTLOId);
			Console.WriteLine("AttributeTypeId {0}", _sAttributeTypeId);
		}
	}
}
