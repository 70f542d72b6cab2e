/*
 * Keeps two data sets of device parameters, an offline one and an online one built from it, and
 * addresses each attribute by a combined id of TLO index times 100 plus attribute type. Host
 * requests such as observing, setting values, running methods and entering or leaving menus are
 * queued on an attribute calculation queue. Device traffic goes through a command queue:
 * GetRequestData builds the outgoing bytes, and SetResponseDataAndFlags unpacks the reply into
 * online values and reports errors. Uploads and downloads share one lock-guarded slot, so at most
 * one runs at a time. Parameters are saved and restored as XML text encoded in windows-1252.
 * CreateDefaultDataSets must run before StartAttributeCalculation or any lookup, because Count and
 * the id lookups read the offline data set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using SDKTYPELIBLib;
using DeviceDriverAccess;
using ddT;
using ddV;

namespace DeviceDriver
{
	#region CDataBase class ( Small database class )
	public	class	CDataBase
	{
		/// <summary>
		/// SetResponseDataAndFlags builds no error text for this response code, even when no
		/// matching response code marks it as success.
		/// </summary>
		public const int							_ciHARTFieldDeviceSpecificeResponseCode	= 129;
		/// <summary>
		/// Splits a combined attribute id into TLO index and attribute type, e.g. TLO 12 with type
		/// 3 gives 1203. Types must stay below 100 for the split to give back the same parts.
		/// </summary>
		private const int							_ciTLOAttributeFactor 		= 100;
		/// <summary>
		/// Used both to encode GetPersistentData output and to decode SetPersistentData input, so
		/// both sides stay in one encoding.
		/// </summary>
		public const string							_csTextEncoding					= "windows-1252";
		public const char						_ccPadChar	= ' ';
		/// <summary>
		/// SetPersistentData applies saved parameters only when the stored version equals this
		/// value.
		/// </summary>
		private const int _ciPersistentDataVersion	= 1;
		/// <summary>
		/// Value written to the data-set-modified attribute whenever a writable offline value is
		/// set.
		/// </summary>
		private const int _ciDataSetModifiedValueModified = 1;
		/// <summary>
		/// Fallback used while the refresh-time attribute cannot be found.
		/// </summary>
		private const int _ciDynamicRefreshTimeDefault = 5;															//  5 Second

		/// <summary>
		/// Online values come from device replies; all metadata lookups (kind, name, ids, Count) go
		/// to the offline set.
		/// </summary>
		private	CDataSet					_dsOnline 					= null;
		private	CDataSet					_dsOffline 					= null;
		private	CAttrCalcQueue				_acq						= null;
		private	CCmdQueue					_cmdq						= new CCmdQueue();
		private CMethod _pCMethod	= new CMethod();
		/// <summary>
		/// Zero means the modified-flag attribute id is not yet known; it is looked up on first use
		/// in ValueMenuItemSetValue.
		/// </summary>
		private int _iDataSetModifiedValueAttrId = 0;

		private	ISDKManager					_pSDKManager				= null;
		private	ISDKCommServer				_pSDKCommServer				= null;
		private string						_sModuleID					= null;

		/// <summary>
		/// Guards _UpDownload, which is non-null only while an upload or download runs.
		/// </summary>
		private object						_oUpDownloadLock			= new object();
		private CUpDownload					_UpDownload					= null;

		// Current connection state
		private enumSDKConnectionState		_enCurOnOffStatus			= enumSDKConnectionState.sdkstOffLine;

		/// <summary>
		/// Cached once the refresh-time attribute is found; cleared in StopAttributeCalculation so
		/// it is read again afterwards.
		/// </summary>
		Types.IAttrValueSignedInteger4 _DynamicRefreshTimeValue			= null;

		string								_sLangId = "en";

		/// <summary>
		/// Last response data stored by SetResponseDataAndFlags; the message is shown and reset at
		/// the end of that method.
		/// </summary>
		string _sCurrentResponseCodeMessage = null;
		byte _byCurrentResponseCode = 0;
		byte _byCurrentDeviceStatus = 0;

		public CDataBase()
		{
			// The queue keeps a reference back to this database; data sets are not created here.
			_acq = new CAttrCalcQueue(this);
		}
		
		/// <summary>
		/// Offline is built first because the online set is created as a copy-derived set from it.
		/// </summary>
		public void	CreateDefaultDataSets()
		{
			_dsOffline = new CDataSet();
			_dsOffline.CreateDefaultOfflineDataSet(this);
			_dsOnline = new CDataSet();
			_dsOnline.CreateOnlineDataSetFromOffline(_dsOffline, this);
		}

		/// <summary>
		/// Stores manager and module id, opens a communication object, starts both queues, then
		/// recalculates all offline variables so their values are current before use.
		/// </summary>
		public	void				StartAttributeCalculation(ISDKManager SDKManager, string moduleID)
		{
			_pSDKManager = SDKManager;
			_sModuleID = moduleID;
			_pSDKCommServer = _pSDKManager.CreateCommunicationObject();
			_pCMethod.Initalize(this);

			_acq.Start();
			_cmdq.Start();

			RecalcDataSet(Types.eOnOfflineIdx.eOffline);
		}

		/// <summary>
		/// Clears the manager references after both queues are stopped.
		/// </summary>
		public	void				StopAttributeCalculation()
		{
			_cmdq.Stop();
			_acq.Stop();
			_pSDKCommServer = null;
			_pSDKManager = null;
			_DynamicRefreshTimeValue = null;
		}


		/// <summary>
		/// Picks the data set by idx, splits the id into TLO index and attribute type, and returns
		/// that attribute. Gives null for any other idx, a missing data set, an unknown TLO or a
		/// missing attribute.
		/// </summary>
		private	CAttr				GetAttrSafe(int iAttrIdx, Types.eOnOfflineIdx idx, bool bSafe)
		{
			CDataSet ds = null;
			switch(idx)
			{
			case Types.eOnOfflineIdx.eOffline:
				ds = _dsOffline;
				break;
			case Types.eOnOfflineIdx.eOnline:
				ds = _dsOnline;
				break;
			}
			CAttr ret = null;
			if(ds != null)
			{
				// E.g. id 1203 gives TLO 12 here and attribute type 3 below.
				short iTloIdx = AttrId2TloId(iAttrIdx);
				CTLO tlo = ds.GetTlo(iTloIdx);
				if(tlo != null)
				{
					short iAttrTypeIdx = AttrId2AttrTypeId(iAttrIdx);
					ret = tlo.GetAttr(iAttrTypeIdx);
					if(bSafe)
					{
					}
				}
				else
				{
				}
			}
			return ret;
		}
		public	CAttr				GetAttr(int iAttrIdx, Types.eOnOfflineIdx idx)
		{
			return GetAttrSafe(iAttrIdx, idx, true);
		}
		public	CAttr				GetAttrUnsafe(int iAttrIdx, Types.eOnOfflineIdx idx)
		{
			return GetAttrSafe(iAttrIdx, idx, false);
		}

		/// <summary>
		/// Id 0 means the TLO has no value attribute; the result is also null when the attribute is
		/// not a CAttrVarValue.
		/// </summary>
		public	CAttrVarValue		GetAttrVarValue(Types.eOnOfflineIdx enOnOffline, short iTloId)
		{
			CAttrVarValue ret = null; 
			int attrIdx = GetTLOAttributeId(iTloId, (short)ddT.Types.eAttributeType.eValue);
			if(attrIdx != 0)
			{
				ret = GetAttr(attrIdx, enOnOffline) as CAttrVarValue;
			}

			return ret;
		}

		/// <summary>
		/// Runs two passes over all variables and variable lists: every one is marked dirty before
		/// any is recalculated, so recalculation never meets a TLO that is still marked clean.
		/// Kinds come from the offline set even when ds is the online one.
		/// </summary>
		public	void				RecalcDataSet(Types.eOnOfflineIdx enOnOffline)
		{
			CDataSet ds = null;
			switch(enOnOffline)
			{
			case Types.eOnOfflineIdx.eOffline:
				ds = _dsOffline;
				break;
			case Types.eOnOfflineIdx.eOnline:
				ds = _dsOnline;
				break;
			}
			if(ds != null)
			{
				for(short i=0;i<Count;i++)
				{
					if(GetTLOKind(i)==Types.eTLOKind.eEDDLVar || GetTLOKind(i)==Types.eTLOKind.eEDDLVarList)
					{
						CTLO tlo = ds.GetTlo(i);
						if(tlo!=null)
						{
							tlo.MarkDirty();
						}
					}
				}
				for(short i=0;i<Count;i++)
				{
					if(GetTLOKind(i)==Types.eTLOKind.eEDDLVar || GetTLOKind(i)==Types.eTLOKind.eEDDLVarList)
					{
						CTLO tlo = ds.GetTlo(i);
						if(tlo!=null)
						{
							tlo.Recalc();
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the request bytes: indexed commands start with the index, high byte first (0x0123
		/// gives 01 23), then the online value bytes of each write variable follow in order.
		/// Returns an empty array for neither, and null when any write variable lacks a value
		/// attribute. An index of 0x10000 or more overflows Convert.ToByte and throws.
		/// </summary>
		public object GetRequestData(CCmd cmd)
		{
			byte[] requestData = new byte[0];
			if(cmd is CCmdIndexed)
			{
				requestData = new byte[CCmdIndexed._ciIndexSize];
				requestData[0] = Convert.ToByte(((CCmdIndexed)cmd).Index >> 8);
				requestData[1] = Convert.ToByte(((CCmdIndexed)cmd).Index & 0xFF);
			}
			if(cmd.WriteVarIds != null)
			{
				for(int i=0;i<cmd.WriteVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cmd.WriteVarIds[i]);
					if(avv == null)
					{
						requestData = null;
						break;
					}
					// The new array is sized by ByteSize, and the value bytes are copied after the
					// bytes gathered so far.
					byte[] nr = new byte[requestData.Length + avv.ByteSize];
					requestData.CopyTo(nr, 0);
					avv.ByteArrayValue.CopyTo(nr, requestData.Length);
					requestData = nr;
				}
			}
			return requestData;
		}

		/// <summary>
		/// Builds the user error text. Request and reply bytes appear as space-separated two-digit
		/// lowercase hex, e.g. bytes 0x01 and 0xAB give "01 ab"; they are empty when the data is
		/// missing or not a byte array. The format string holds an English and a German text split
		/// by "|de|", and LangText chooses one by LanguageId.
		/// </summary>
		string CommunicationErrorText(CSDKHartProtocol protocol, CResponseCode responseCode, byte rspCode, byte deviceStatus)
		{
			string requestDataStr = string.Empty;
			//get the Request data string
			if(protocol.RequestData != null && protocol.RequestData is byte[])
			{
				byte[] requestData = protocol.RequestData as byte[];
				if(requestData != null && requestData.Length != 0)
				{
                    StringBuilder requestDataBuilder = new StringBuilder();
                    bool bFirstItem = true;
					for(int i=0;i<requestData.Length;i++)
					{
                        if (bFirstItem)
                        {
                            bFirstItem = false;
                        }
                        else
                        {
                            requestDataBuilder.Append(" ");
                        }
                        requestDataBuilder.Append(string.Format("{0:x2}", requestData[i]));
					}
					requestDataStr = requestDataBuilder.ToString();
				}
			}
			string replyDataStr = string.Empty;
			//get the reply data string
			if(protocol.ReplyData != null && protocol.ReplyData is byte[])
			{
				byte[] replyData = protocol.ReplyData as byte[];
				if(replyData != null && replyData.Length != 0)
				{
                    StringBuilder replyDataBuilder = new StringBuilder();
                    bool bFirstItem = true;
					for(int i=0;i<replyData.Length;i++)
					{
                        if (bFirstItem)
                        {
                            bFirstItem = false;
                        }
                        else
                        {
                            replyDataBuilder.Append(" ");
                        }
                        replyDataBuilder.Append(string.Format("{0:x2}", replyData[i]));
					}
					replyDataStr = replyDataBuilder.ToString();
				}
			}
			string desc = string.Empty;
			if(responseCode != null)
			{
				desc = CAttrVarLabel.LangText(responseCode.Description, LanguageId);
			}
			string csFmt = CAttrVarLabel.LangText("Command({0}) failed. Response Code {1}, Device Status {2}, Request Data({3}), Reply Data({4}). Description({5}).|de|Kommando({0}) meldet Antwortkode {1},Gerätestatus {2}. Gesendete Daten({3}), Empfangene Daten({4}). Beschreibung({5}):", LanguageId);
			string cs = string.Format(csFmt, protocol.Command.ToString(), rspCode.ToString(), deviceStatus.ToString(), requestDataStr, replyDataStr, desc);
			return cs;
		}

		/// <summary>
		/// Handles a finished transaction. It first stores the response code and device status, and
		/// builds an error message only when the command ran with a nonzero code that no response
		/// code marks as success. Read variables then go through four passes in fixed order: unpack
		/// values (only on success), post-read handlers, communication done, and refresh relations.
		/// This way each handler sees every new value before any completion step. Write variables
		/// get a completion without the read flag. Finally any pending message is shown once and
		/// cleared.
		/// </summary>
		public	void				SetResponseDataAndFlags(CCmdQueueItem cqi, bool bRun, bool bSucc)
		{												  
			byte rspCode = Convert.ToByte(cqi.HartProtocol.ErrorCode);
			_byCurrentResponseCode = rspCode;
			_byCurrentDeviceStatus = Convert.ToByte(cqi.HartProtocol.DeviceStatus);
			_sCurrentResponseCodeMessage = null;

			// Check command's and device's response code
			if(bRun && rspCode != 0)
			{
				CResponseCode responseCode = cqi.HartProtocol.ResponseCodeActive(cqi.Cmd.ResponseCodes);
				if(responseCode == null || responseCode.ResponseAction != CResponseCode.enResponseAction.Success)
				{
					if(rspCode != _ciHARTFieldDeviceSpecificeResponseCode)
					{
						_sCurrentResponseCodeMessage = CommunicationErrorText(cqi.HartProtocol, responseCode, rspCode, _byCurrentDeviceStatus);
					}
				}
			}

			bool bNeedCommDone = true;
			if(cqi.Cmd.ReadVarIds != null)
			{
				bNeedCommDone = false;
				int	offset	= 0;

				// Indexed replies begin with index bytes, which are skipped before the first
				// value.
				if(cqi.Cmd is CCmdIndexed)
				{
					offset += CCmdIndexed._ciIndexSize;
				}

				for(int i=0;i<cqi.Cmd.ReadVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cqi.Cmd.ReadVarIds[i]);
					if(bSucc)
					{
						// Each value reads at offset and moves it by ref, e.g. with a 2-byte
						// index, a 4-byte value then a 1-byte value read at 2 and 6, ending at 7.
						avv.SetValueBytes((byte[])cqi.HartProtocol.ReplyData, ref offset);
					}
				}

				for(int i=0;i<cqi.Cmd.ReadVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cqi.Cmd.ReadVarIds[i]);
					// Handlers may change run and success state, response code and message by ref,
					// and the later passes and the message shown use those changed values.
					avv.RaisePostRead(ref bRun, ref bSucc, ref rspCode, ref _sCurrentResponseCodeMessage);
				}
				for(int i=0;i<cqi.Cmd.ReadVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cqi.Cmd.ReadVarIds[i]);
					avv.CommunicationDone(bSucc, rspCode, true);
				}
				for(int i=0;i<cqi.Cmd.ReadVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cqi.Cmd.ReadVarIds[i]);
					avv.RunRefreshRelations();
				}
			}

			if(cqi.Cmd.WriteVarIds != null)
			{
				bNeedCommDone = false;
				for(int i=0;i<cqi.Cmd.WriteVarIds.Length;i++)
				{
					CAttrVarValue avv = GetAttrVarValue(Types.eOnOfflineIdx.eOnline, cqi.Cmd.WriteVarIds[i]);
					avv.CommunicationDone(bSucc, rspCode, false);
				}
			}

			// Only when the command names no read or write variables does the queue item's own
			// value get the completion.
			if(bNeedCommDone && cqi.AttrVarValue != null)
			{
				cqi.AttrVarValue.CommunicationDone(bSucc, rspCode, true);
			}

			if(cqi.CallBack != null)
			{
				// Requires cqi.AttrVarValue to be set whenever a callback is given.
				cqi.AttrVarValue.DoUpdate(cqi.CallBack);
			}

			// got this far so lets look to see if there is a response code message to display and clear it
			if (_sCurrentResponseCodeMessage != null && _sCurrentResponseCodeMessage != string.Empty)
			{
		    	(SDKManager as ISDKUserInteraction).ErrorMessage(ModuleID,CAttrVarLabel.LangText(_sCurrentResponseCodeMessage, LanguageId));
				_sCurrentResponseCodeMessage = null;
			}
		}

		/// <summary>
		/// Responses are not handled at once but queued on the attribute calculation queue.
		/// </summary>
		public	void				AddResponseData(CCmdQueueItem cqi)
		{
			_acq.Add(new CAttrCalcQueueItemResponse(cqi));
		}

		public	void				AddReadTransactionRequest(CCmdQueueItem qi)
		{
			_cmdq.AddReadRequest(qi);
		}

		public	void				AddWriteTransactionRequest(CCmdQueueItem qi)
		{
			_cmdq.AddWriteRequest(qi);
		}

		public	void				AddTransactionResponse(CCmdQueueItem qi)
		{
			_cmdq.AddResponse(qi);
		}

		public void	AddMethodTransaction(CCmdQueueItem qi)
		{
			_cmdq.AddMethodRequest(qi);
		}

		public void MethodActivate(bool bStart)
		{
			_cmdq.MethodActivate(bStart);
		}

		/// <summary>
		/// Reads the refresh time from the offline refresh-time attribute via TriggerObserve, which
		/// returns the current value object right away. The object is cached once found, and 5
		/// seconds is used until then. A result of zero or below becomes Int32.MaxValue, e.g. 0
		/// gives 2147483647, so no refresh comes due.
		/// </summary>
		public int GetDynamicRefreshTime()
		{
			int iTime = _ciDynamicRefreshTimeDefault;
			if(_DynamicRefreshTimeValue == null)
			{
				if(_dsOffline != null)
				{
					int AttrNum = GetTLOAttributeId(GetTLOId(enumTLO.__DDC__DYNAMIC_REFRESHTIME), (short)ddT.Types.eAttributeType.eValue);
					Types.tAttributeFlags enFlags;
					Types.tParamFlags enParamFlags;
					Types.IAttributeValueBase ret = TriggerObserve(AttrNum, Types.eOnOfflineIdx.eOffline, out enFlags, out enParamFlags);
					_DynamicRefreshTimeValue = ret as Types.IAttrValueSignedInteger4;
				}
				if(_DynamicRefreshTimeValue != null)
				{
					iTime = _DynamicRefreshTimeValue.GetValue();
				}
			}
			else
			{
				iTime = _DynamicRefreshTimeValue.GetValue();
			}

			// invalid value?
			if(iTime <= 0)
			{
				iTime = Int32.MaxValue;
			}

			return iTime;
		}

		/// <summary>
		/// Refresh checks are skipped while an upload or download is running.
		/// </summary>
		public void	CheckRefreshTime()
		{
			if(_dsOnline != null)
			{
				if(_UpDownload == null)
				{
					_dsOnline.CheckRefreshTime();
				}
			}

		}

		/// <summary>
		/// Offline-only lookups like this one return an empty or zero default when no data set
		/// exists.
		/// </summary>
		internal string	GetLabel(enumTLO tlo, params int[] index)
		{
			string str = string.Empty;
			if(_dsOffline != null)
			{
				str = _dsOffline.GetLabel(tlo, index);
			}
			return str;
		}

		internal string	GetHelpLabel(enumTLO tlo)
		{
			string str = string.Empty;
			if(_dsOffline != null)
			{
				str = _dsOffline.GetHelpLabel(tlo);
			}
			return str;
		}

		internal int	GetValue(enumTLO tlo)
		{
			int iVal = 0;
			if(_dsOffline != null)
			{
				iVal = _dsOffline.GetValue(tlo);
			}
			return iVal;
		}

		public	enumSDKConnectionState			ConnectionStatus
		{
			get
			{
				return _enCurOnOffStatus;
			}
		}


		public	Types.eTLOKind	GetTLOKind(short TLO)
		{
			Types.eTLOKind ret = Types.eTLOKind.eUnknown;
			if(_dsOffline != null)
			{
				ret = _dsOffline.GetTLOKind(TLO);
			}
			return ret;
		}

		public	string				GetTLOName(short iTloIdx)
		{
			string	ret = null;
			if(_dsOffline != null)
			{
				ret = _dsOffline.GetTLOName(iTloIdx);
			}
			return ret;
		}

		/// <summary>
		/// Returns 0 when no data set exists or the name is unknown; callers treat 0 as no TLO.
		/// </summary>
		public	short				GetTLOId(string TLOName)
		{
			short ret = 0;
            if (_dsOffline != null)
			{
				ret = _dsOffline.GetTLOId(TLOName);
			}
			return ret;
		}

		/// <summary>
		/// The TLO name is the enum's description with the given indexes applied.
		/// </summary>
		internal short GetTLOId(enumTLO eTlo, params int[] index)
		{
			return GetTLOId(CConsts.GetEnumDescription(eTlo, index));
		}

		public	int					GetTLOAttributeId(short shTLOid, short shAttributeTypeId)
		{
			int ret = 0;
			if(_dsOffline != null)
			{								    
				ret = _dsOffline.GetTLOAttributeId(shTLOid, shAttributeTypeId);
			}
			return ret;
		}

		/// <summary>
		/// Returns the current value and flags at once, while the observer registration runs later
		/// on the queue. Both flags are zero and the result null when the attribute is not found.
		/// </summary>
		public	Types.IAttributeValueBase		StartObserve(int iAttrIdx, Types.eOnOfflineIdx onOffline, Types.tObserverCallBack observer, 
								out Types.tAttributeFlags enAttrflags, out Types.tParamFlags enParamflags)
		{
			Types.IAttributeValueBase ret = null;
			enAttrflags = (Types.tAttributeFlags)0;
			enParamflags = (Types.tParamFlags)0;
			CAttr attr = GetAttr(iAttrIdx, onOffline);
			if(attr != null)
			{
				ret = attr.GetFlags(out enAttrflags, out enParamflags);
				_acq.Add(new CAttrCalcQueueItemStartObserve(iAttrIdx, attr, observer));
			}
			return ret;
		}

		public	Types.IAttributeValueBase		TriggerObserve(int iAttrIdx, Types.eOnOfflineIdx onOffline, 
								out Types.tAttributeFlags enAttrflags, out Types.tParamFlags enParamflags)
		{
			return TriggerObserve(iAttrIdx, onOffline, null, out enAttrflags, out enParamflags);
		}

		/// <summary>
		/// Like StartObserve, but queues a one-time trigger; the observer may be null.
		/// </summary>
		public	Types.IAttributeValueBase		TriggerObserve(int iAttrIdx, Types.eOnOfflineIdx onOffline, Types.tObserverCallBack observer, 
								out Types.tAttributeFlags enAttrflags, out Types.tParamFlags enParamflags)
		{
			Types.IAttributeValueBase ret = null;
			enAttrflags = (Types.tAttributeFlags)0;
			enParamflags = (Types.tParamFlags)0;
			CAttr attr = GetAttr(iAttrIdx, onOffline);
			if(attr != null)
			{
				ret = attr.GetFlags(out enAttrflags, out enParamflags);
				_acq.Add(new CAttrCalcQueueItemTriggerObserve(iAttrIdx, attr, observer));
			}
			return ret;
		}

		public	void				StopObserve(int iAttrIdx, Types.eOnOfflineIdx onOffline, Types.tObserverCallBack observer)
		{
			CAttr attr = GetAttr(iAttrIdx, onOffline);
			if(attr != null)
			{
				_acq.Add(new CAttrCalcQueueItemStopObserve(iAttrIdx, attr, observer));
			}
		}

		public	void				MethodMenuItemExecute(int iAttrIdx, Types.eOnOfflineIdx onOffline, Types.tMethodExecCallBack callback)
		{
			CAttr attr = GetAttr(iAttrIdx, onOffline);
			if(attr != null)
			{
				_acq.Add(new CAttrCalcQueueItemExecute(iAttrIdx, attr, callback, this));
			}
		}

		public	void				AnyMenuItemEnterScope(short			shTloId, 
														  Types.eOnOfflineIdx	onOffline, 
														  Types.tChangeScopeCallback	callback)
		{
			_acq.Add(new CAttrCalcQueueItemEnterScope(shTloId, onOffline, callback, this));
		}

		public	void				AnyMenuItemExitScope(short			shTloId,	
														 Types.eOnOfflineIdx	onOffline, 
														 Types.tChangeScopeCallback	callback)
		{
			_acq.Add(new CAttrCalcQueueItemExitScope(shTloId, onOffline, callback, this));
		}

		/// <summary>
		/// Queues the new value. For a writable offline attribute it also queues setting the
		/// data-set-modified attribute to 1, without a callback. If that id lookup gives 0, the
		/// lookup is repeated on the next call.
		/// </summary>
		public	void				ValueMenuItemSetValue(int	iAttrIdx, 
												 Types.eOnOfflineIdx	onOffline, 
												 object				value, 
												 Types.tSetValueCallBack	callback)
		{
			CAttr attr = GetAttr(iAttrIdx, onOffline);
			if(attr != null)
			{
				_acq.Add(new CAttrCalcQueueItemValueSet(iAttrIdx, attr, value, callback, this));
				if(onOffline == Types.eOnOfflineIdx.eOffline)
				{
					if((attr.ParamFlags & Types.tParamFlags.eParamFlagReadOnly)==0)
					{
						if(_iDataSetModifiedValueAttrId == 0)
						{
							_iDataSetModifiedValueAttrId = GetTLOAttributeId(GetTLOId(enumTLO.__DDC_ADDONS_0___DDC__DATASETMODIFIED), (short)ddT.Types.eAttributeType.eValue);
						}

						CAttr dataSetModifiedAttr = GetAttrUnsafe(_iDataSetModifiedValueAttrId, Types.eOnOfflineIdx.eOffline);
						if(dataSetModifiedAttr != null)
						{
							_acq.Add(new CAttrCalcQueueItemValueSet(_iDataSetModifiedValueAttrId, dataSetModifiedAttr, _ciDataSetModifiedValueModified, null, this));
						}
					}
				}
			}
		}

		/// <summary>
		/// The reference is taken under the lock and the cancel is called outside it, so
		/// CancelUpDownload runs without holding the lock.
		/// </summary>
		public	void				CancelUpDownload()
		{
			CUpDownload ud = null;
			lock(_oUpDownloadLock)
			{
				if(_UpDownload != null)
				{
					ud = _UpDownload;
				}
			}
			if(ud != null)
			{
				ud.CancelUpDownload();
			}
		}

		/// <summary>
		/// Claims the single up/download slot and returns false at once if it is taken. Online
		/// state is sampled under the same lock. The online set is recalculated before the upload,
		/// and the slot is freed after it returns.
		/// </summary>
		public	bool				PerformUploadFromDevice(bool CopyToOffline)
		{
			bool bRet = false;
			bool bDeviceOnline = false;
			CUpDownload loUpDownload = null;
			lock(_oUpDownloadLock)
			{
				if(_UpDownload == null)
				{
					_UpDownload = new CUpDownload(this);
					loUpDownload = _UpDownload;
					bDeviceOnline = (_enCurOnOffStatus == enumSDKConnectionState.sdkstOnLine);
				}
			}
			if(loUpDownload != null)
			{
				RecalcDataSet(Types.eOnOfflineIdx.eOnline);
				bRet = loUpDownload.PerformUploadFromDevice(CopyToOffline, bDeviceOnline);
				lock(_oUpDownloadLock)
				{
					_UpDownload = null;
				}
			}
			return bRet;
		}

		/// <summary>
		/// Same slot handling as PerformUploadFromDevice, without recalculating first.
		/// </summary>
		public	bool				PerformDownloadToDevice()
		{
			bool bRet = false;
			bool bDeviceOnline = false;
			CUpDownload loUpDownload = null;
			lock(_oUpDownloadLock)
			{
				if(_UpDownload == null)
				{
					_UpDownload = new CUpDownload(this);
					loUpDownload = _UpDownload;
					bDeviceOnline = (_enCurOnOffStatus == enumSDKConnectionState.sdkstOnLine);
				}
			}
			if(loUpDownload != null)
			{
				bRet = loUpDownload.PerformDownloadToDevice(bDeviceOnline);
				lock(_oUpDownloadLock)
				{
					_UpDownload = null;
				}
			}
			return bRet;
		}

		#region ISDKDDDevice members
		/// <summary>
		/// Acts on transitions only. Going online ends edits on every online variable and
		/// recalculates the online set. The new state is stored before a running up/download is
		/// told of the change; the method object is told of going offline only when one is running.
		/// The command queue is informed on every call.
		/// </summary>
		public	void				OnConnectionStatusChange(string BusID, enumSDKConnectionState iStatus)
		{
			bool bMakeOnline = (iStatus == enumSDKConnectionState.sdkstOnLine && _enCurOnOffStatus != enumSDKConnectionState.sdkstOnLine);
			bool bMakeOffline = (iStatus != enumSDKConnectionState.sdkstOnLine && _enCurOnOffStatus == enumSDKConnectionState.sdkstOnLine);
			if(bMakeOnline)
			{
				for(short i=0; i<Count; i++)
				{
					if(GetTLOKind(i)==Types.eTLOKind.eEDDLVar)
					{
						CTLO tlo = _dsOnline.GetTlo(i);
						if(tlo!=null)
						{
							CAttr attr = tlo.GetAttr((short)ddT.Types.eAttributeType.eValue);
							if(attr != null && attr is CAttrVarValue)
							{
								CAttrVarValue avv = attr as CAttrVarValue;
								avv.EditDone();
							}
						}
					}
				}
				RecalcDataSet(Types.eOnOfflineIdx.eOnline);
			}
			_enCurOnOffStatus = iStatus;
			if(bMakeOnline || bMakeOffline)
			{
				CUpDownload ud = null;
				lock(_oUpDownloadLock)
				{
					if(_UpDownload != null)
					{
						ud = _UpDownload;
					}
				}
				if(ud != null)
				{
					if(bMakeOnline)
					{
						ud.DeviceIsOnline();
					}
					if(bMakeOffline)
					{
						ud.DeviceIsOffline();
						_pCMethod.DeviceIsOffline();
					}
				}
			}
			// Copied to a local before the null check.
			CCmdQueue loQueue = _cmdq;
			if(loQueue != null)
			{
				loQueue.OnConnectionStatusChange(_enCurOnOffStatus == enumSDKConnectionState.sdkstOnLine);
			}
		}

		public	void				UnlockGUI()
		{
		}


		public	enumSDKQueryDisconnectResult QueryDestroyModule(string moduleID)
		{
			return enumSDKQueryDisconnectResult.sdkqdrCanClose;
		}

		public void Disconnect()
		{

		}
		
		/// <summary>
		/// Decodes the bytes with windows-1252 and parses the XML with DTD processing prohibited
		/// and no resolver. Each saved parameter is matched by name to an offline value; names with
		/// no TLO or value attribute are skipped. ToBeWritten sets the edit flag. The offline set
		/// is recalculated even when the version does not match.
		/// </summary>
		public	void				SetPersistentData(object varData)
		{
			byte[] baData = varData as byte[];
			string str = Encoding.GetEncoding(_csTextEncoding).GetString(baData);
			System.IO.StringReader tr = new System.IO.StringReader(str);
			XmlTextReader reader = new XmlTextReader(tr);
			reader.DtdProcessing = DtdProcessing.Prohibit;
			reader.XmlResolver = null;
			DeviceTypePersistencyXmlSerializer ser = new DeviceTypePersistencyXmlSerializer();
			DeviceTypePersistency	data =  ser.Deserialize(reader) as DeviceTypePersistency;
			if(data.Version == _ciPersistentDataVersion)
			{
				foreach(Parameter p in data)
				{
					short TLOId = GetTLOId(p.Name);
					if(TLOId != 0)
					{
						int AttrId = GetTLOAttributeId(TLOId, (short)ddT.Types.eAttributeType.eValue);
						if(AttrId != 0)
						{
							CAttr attr = GetAttr(AttrId, Types.eOnOfflineIdx.eOffline);
							if(attr != null && attr is CAttrVarValue)
							{
								CAttrVarValue avv = attr as CAttrVarValue;
								avv.HexStringValue = p.Value;
								if(p.ToBeWritten)
								{
									avv.SetEditFlag();
								}
							}
						}
					}
				}
			}
			RecalcDataSet(Types.eOnOfflineIdx.eOffline);
		}

		public	enumSDKQueryDisconnectResult QueryDisconnect()
		{
			return enumSDKQueryDisconnectResult.sdkqdrDoDisconnect;
		}

		public	bool				OnIdle(int lCount)
		{
			return false;
		}

		public	bool				OnPrint(ref object PrintData, int lType)
		{
			return false;						
		}

		public	object				GetModuleKey()
		{
			return null;
		}

		public	void				Initialize(string moduleID, 
											    int lFunctionId, 
											    string bstrInitialization, 
											    ISDKManager pSDKManager)
		{
		}

		/// <summary>
		/// Saves offline values as hex strings for TLOs from index 1 upwards. A TLO is included
		/// only when it has both a value and a menu attribute, a writable CAttrVarValue, and a
		/// name. The XML is encoded in windows-1252 to match SetPersistentData.
		/// </summary>
		public	object				GetPersistentData()
		{
			DeviceTypePersistency ret = new DeviceTypePersistency();
			ret.Version = _ciPersistentDataVersion;

			for(short i=1; i<_dsOffline.Count; i++)
			{
				int AttrId = GetTLOAttributeId(i, (short)ddT.Types.eAttributeType.eValue);
				int menuatt = GetTLOAttributeId(i, (short)ddT.Types.eAttributeType.eMenu);
				if(AttrId != 0 && menuatt != 0)
				{
					CAttr attr = GetAttr(AttrId, Types.eOnOfflineIdx.eOffline);
					if(attr != null && attr is CAttrVarValue && (attr.ParamFlags & Types.tParamFlags.eParamFlagReadOnly) != Types.tParamFlags.eParamFlagReadOnly)
					{
						string name = _dsOffline.TloIdx2NameId(i);
						if(name != null)
						{
							CAttrVarValue avv = attr as CAttrVarValue;
							Parameter	p = new Parameter();
							p.Name = name;
							p.Value = avv.HexStringValue;
							p.ToBeWritten = ((attr.ParamFlags & Types.tParamFlags.eParamFlagToBeWritten) == Types.tParamFlags.eParamFlagToBeWritten);
							ret.Add(p);
						}
					}
				}
			}
			DeviceTypePersistencyXmlSerializer ser = new DeviceTypePersistencyXmlSerializer();
			System.IO.StringWriter tw = new System.IO.StringWriter();
			XmlWriter writer = new XmlTextWriter(tw);
			ser.Serialize(writer, ret);
			string str = tw.ToString();
			byte[] data = Encoding.GetEncoding(_csTextEncoding).GetBytes(str);
			return data;
		}

		/// <summary>
		/// Passes the language to the method object and to both data sets.
		/// </summary>
		public	void				OnLanguageIDChange(string bstrNewLanguageID)
		{
			_sLangId = bstrNewLanguageID;
			SetLanguageId();
		}

		public	bool				OnFdtPrint(ref string xmlDocument)
		{
			return false;			// No Data => Run Module
		}


		public	void				LockGUI()
		{
		}
		#endregion

		#region public properties
		public	ISDKCommServer		CommServer
		{
			get
			{
				return _pSDKCommServer;
			}
		}

		/// <summary>
		/// Needs the offline set to exist; Convert.ToInt16 throws above 32767 entries.
		/// </summary>
		public	short				Count
		{
			get
			{
				return Convert.ToInt16(_dsOffline.Count);
			}
		}

		public	ISDKManager			SDKManager
		{
			get
			{
				return _pSDKManager;
			}
		}

		public	string				ModuleID
		{
			get
			{
				return _sModuleID;
			}
		}

		public CMethod Method
		{
			get
			{
				return _pCMethod;
			}
		}

		public byte CurrentResponseCode
		{
			get {return _byCurrentResponseCode; }
		}

		public string CurrentResponseCodeMessage
		{
			get {return _sCurrentResponseCodeMessage; }
			set {_sCurrentResponseCodeMessage = value; }
		}

		public byte CurrentDeviceStatus
		{
			get {return _byCurrentDeviceStatus; }
		}

		public	string				LanguageId
		{
			get
			{
				return _sLangId;
			}
		}
		#endregion

		#region Attribute Id's
		/// <summary>
		/// E.g. 1203 gives 12; 936 rebuilds 1203 from 12 and 3.
		/// </summary>
		public static short	AttrId2TloId(int id)
		{
			return Convert.ToInt16(id / _ciTLOAttributeFactor);
		}

		public static short AttrId2AttrTypeId(int id)
		{
			return Convert.ToInt16(id % _ciTLOAttributeFactor);
		}

		public static int TLOAttrTypeId2AttrId(short TLO, short AttributeTypeId)
		{
			return (TLO * _ciTLOAttributeFactor + AttributeTypeId);
		}
		#endregion

		#region private methods
		private void SetLanguageId()
		{
			Method.SetLanguageId(_sLangId);
			if(_dsOffline != null)
			{
				_dsOffline.SetLanguageId(_sLangId);
			}
			if(_dsOnline != null)
			{
				_dsOnline.SetLanguageId(_sLangId);
			}
		}

		#endregion
	}
	#endregion


}
