using System;
using System.Collections;
using Types;
using DeviceDriverAccess;

namespace DeviceDriver
{
	/// <summary>
	/// Basisklasse der Attribute. Jedes Strukturelement muss von dieser Klasse abgeleitet sein.
	/// </summary>
	public class CAttr : Types.IAttributeValueBase
	{
		private eTLOKind _enKind = eTLOKind.BlockID; //! The TLO Kind. Used to create the right TLO Instance.
		private int _iAttrIdx = -1;                //! AttributId of the Attribute. 
		private eOnOfflineIdx _enOnOfflineIdx = eOnOfflineIdx.online; //! Offline-/Online-Index Flag. Attribut is to use in the Online- or Offlinetable.
		protected tAttributeFlags _enAttrFlags = tAttributeFlags.AttributeChanged | tAttributeFlags.AttributeValid; //! Current Attribute Flags of this instance
		protected tParamFlags _enParamFlags = tParamFlags.Dirty | tParamFlags.Changed | tParamFlags.LinkedOffline | tParamFlags.UpdateNeed; //! Current Parameter Flags of this instance
		protected ArrayList _alObsCallBack = new ArrayList(); //! Observerlist callback of Observer of this TLO 
		protected ArrayList _alAttrId = new ArrayList(); //! Observerlist AttributeId of Observer of this TLO
		protected CAttr _CopiedRef = null;     //! Reference to copied object.
		private int _iActiveReadCounter = 0;      // Counts the usage of attribute and its dependencies from GUI side. Necessary for enabling (=0) or disabling (>0) instasneous reads.
		private int _iActiveWriteCounter = 0;     // Counts the usage of attribute and its dependencies from GUI side. Necessary for enabling (=0) or disabling (>0) instantaneous writes.
		private CDataBase _dataBase = null;        // Reference to a database object for all kind of purposes...

		//! Konstruktor: Erzeugt eine Instanz mit dem übergebenen Inhalt.
		public CAttr(short shAttrIdx)  /*! idx out of tdd! */
		{
			// Built under TLO id 0; SetTloId later moves it to its TLO and keeps the type id.
			_iAttrIdx = CDataBase.TLOAttrTypeId2AttrId(0, shAttrIdx);
			// The type test sees the runtime type, so a CAttrVarValue gets DefaultViewVar even
			// though this runs in the base constructor.
			_enAttrFlags |= (this is CAttrVarValue ? tAttributeFlags.DefaultViewVar : tAttributeFlags.DefaultViewOther);
		}

		//! Konstruktor: Erzeugt eine Instanz und kopiert den Inhalt der übergebenen Instanz.
		public CAttr(CAttr src) //! Source-Instanz für den Kopiervorgang.
		{
			_enKind = src._enKind;
			_iAttrIdx = src._iAttrIdx;
			_enOnOfflineIdx = src._enOnOfflineIdx;
			// Read through the virtual properties, so a subclass override decides which flags the
			// copy starts with.
			_enAttrFlags = src.AttributeFlags;
			_enParamFlags = src.ParamFlags;
			_alObsCallBack = new ArrayList();
			_alAttrId = new ArrayList();
			// The two observer lists are copied pairwise by index; they must stay the same length,
			// since StopObserve and FireUpdate index them together.
			for (int i = 0; i < src._alAttrId.Count; ++i)
			{
				_alAttrId.Add(src._alAttrId[i]);
				_alObsCallBack.Add(src._alObsCallBack[i]);
			}
			// The database reference is shared, not copied, and after this the source's copied
			// reference names only the newest copy.
			_dataBase = src._dataBase;
			// Reference to copied structure.
			src._CopiedRef = this;
		}

		//! Copy- Funktion zum kopieren dieser Instanz. 
		public virtual CAttr Copy() //! Neue Instanz mit dem Inhalt dieser Instanz.
		{
			// Defaultimplementierung. Muss unbedingt in jeder Childklasse ueberschrieben werden.
			return null;
		}

		//! Get the AttributeTypeIdEnum (idx in tdd) of this instance.
		internal short AttributeTypeId
		{
			get { return CDataBase.AttrId2AttrTypeId(_iAttrIdx); }
		}

		//! Referenz auf kopierte Attributsstruktur
		public virtual CAttr GetCopiedRef()  //! Returns a reference to the copied attribute instance.
		{
			return _CopiedRef;
		}

		//! Reset the copied reference. E.g. done after restoring DD strucures.
		public void ClearCopiedRef()
		{
			_CopiedRef = null;
		}

		//! Switch this instance to another TLO (done after copy when TLO became TLOInstance)
		public void SetTloId(short shTloId)
		{
			short shOldTypeId = CDataBase.AttrId2AttrTypeId(_iAttrIdx);
			// Only the TLO part changes; the type id read above is kept.
			_iAttrIdx = CDataBase.TLOAttrTypeId2AttrId(shTloId, shOldTypeId);
		}

		//! Start der Observierung eines einzelnen Attributes.
		public virtual void StartObserve(int iAttrId, tObserverCallBack observer)	//! AttributeId of observer is to be notified at changes. Observer callback to be called at changes.
		{
			// Both lists change under one lock so each index keeps pairing an attribute id with
			// its callback.
			lock (_alObsCallBack.SyncRoot)
			{
				_alAttrId.Add(iAttrId);				// Liste der AttributeIds in der diese Struktur auftaucht   
				_alObsCallBack.Add(observer);		// Liste der Observer Callback Methoden der AttributObjectTypen
			}

			_enAttrFlags |= tAttributeFlags.ObserverListExists;
			// Calculate right now first time
			AttributeCalculation();
			// Every observer, the new one included, is called at once with the freshly calculated
			// flags.
			FireUpdate();
		}

		//! Ende der Observierung eines einzelnen Attributes (Gegenstueck zu StartObserve).
		public virtual void StopObserve(int iAttrId, tObserverCallBack observer)	//! AttributeId and observer callback given to StartObserve.
		{
			lock (_alObsCallBack.SyncRoot)
			{
				for (int i = 0; i < _alAttrId.Count; i++)
				{
					// Only the first matching pair is removed, so an observer registered twice
					// needs two calls.
					if ((int)_alAttrId[i] == iAttrId && Equals(_alObsCallBack[i], observer))
					{
						_alAttrId.RemoveAt(i);
						_alObsCallBack.RemoveAt(i);
						break;
					}
				}
				// The flag is cleared only once the list is empty; offline calculation then
				// returns early.
				if (_alAttrId.Count == 0)
				{
					_enAttrFlags &= ~tAttributeFlags.ObserverListExists;
				}
			}
		}

		//! Triggern eines Observers
		public virtual void TriggerObserve(int iAttrId, tObserverCallBack observer)
		{
			if (observer != null)
			{
				// Observer exceptions are swallowed so one failing observer cannot break the
				// caller.
				try
				{
					observer(this, AttributeFlags, ParamFlags, iAttrId, _enOnOfflineIdx);
				}
				catch (Exception)
				{
				}
			}
		}

		//! Retrieve flags for this attribut instance
		public virtual IAttributeValueBase GetFlags(out tAttributeFlags enAttrflags, out tParamFlags enParamflags)
		{
			enAttrflags = AttributeFlags;
			enParamflags = ParamFlags;
			return this;
		}

		//! Get Attribute-/Parameterflags der Instanz
		public virtual tParamFlags ParamFlags
		{
			get
			{
				return _enParamFlags;
			}
		}

		//! Get Attribute-/Parameterflags der Instanz
		public virtual tAttributeFlags AttributeFlags
		{
			get
			{
				return _enAttrFlags;
			}
		}

		// Calculate own flags.
		public virtual void AttributeCalculation()
		{
			// Constant attributes clear all change bits and skip the rest, in either table.
			if (Constant)
			{
				// Known as constant. Attributes  and parameter flags won't change at all.
				_enAttrFlags &= ~tAttributeFlags.AttributeChanged;       // Reset AttributChanged
				_enParamFlags &= ~(tParamFlags.Dirty | tParamFlags.Changed);             // Reset Dirty + Changed
				_enParamFlags &= ~(tParamFlags.LinkedOffline | tParamFlags.UpdateNeed); // Reset LinkedOffline + UpdateNeeded
				return;
			}
			// Attributes are not constant.
			if (_enOnOfflineIdx == eOnOfflineIdx.online)
			{
				// OnlineTable - default handling. Attributes should not change momentarily.
				_enAttrFlags &= ~tAttributeFlags.AttributeChanged;       // Reset AttributChanged
				_enParamFlags &= ~(tParamFlags.Dirty | tParamFlags.Changed);         // Reset Dirty + Changed
				_enParamFlags &= ~(tParamFlags.LinkedOffline | tParamFlags.UpdateNeed); // Reset LinkedOffline + UpdateNeeded
				// Flags are cleared before this test, so the SelfCalculated types still end with
				// clean change bits online.
				if (SelfCalculated())
				{
					return;
				}
			}
			else
			{
				// OfflineTable - more special handling.
				if ((_enAttrFlags & tAttributeFlags.ObserverListExists) == 0)
				{
					return;      // No observer. Will need less performance if we drop out here.
				}
				if (SelfCalculated())
				{
					return;
				}
				// Irrelevant parameters are handled like constants: all change bits cleared.
				if ((_enParamFlags & tParamFlags.Irrelevant) != 0)
				{
					_enAttrFlags &= ~tAttributeFlags.AttributeChanged;       // Reset AttributChanged
					_enParamFlags &= ~(tParamFlags.Dirty | tParamFlags.Changed);         // Reset Dirty + Changed
					_enParamFlags &= ~(tParamFlags.LinkedOffline | tParamFlags.UpdateNeed); // Reset LinkedOffline + UpdateNeeded
					return;
				}

				// Do work specific to derived class
				CAttrVarValue thisVar = this as CAttrVarValue;
				if (thisVar == null)
				{
					return;
				}
				// Start evaluation of dirty bits.
				if ((_enParamFlags & (tParamFlags.Reading | tParamFlags.Writing)) == 0)
				{                                         // We are not yet reading or writing actively.
					if ((_enParamFlags & tParamFlags.Dirty) != 0 || (_enParamFlags & tParamFlags.Updating) != 0 || (_enParamFlags & tParamFlags.Static) == 0) // We are dirty, updating or still dynamic.
					{
						CCmd RdHdlCmd = thisVar.GetReadCmd();
						// Without a read command the change bits are cleared only when this TLO's
						// handling attribute lacks ReadOnline; otherwise they stay set.
						if (RdHdlCmd == null)
						{
							// ReadHandling, remove dirty flag.
							if (DataBase != null)
							{
								// Finds the handling attribute of the same TLO in the same table
								// by joining this TLO id with the handling type id.
								CAttrVarHandling varFree = DataBase.GetAttr(CDataBase.TLOAttrTypeId2AttrId(CDataBase.AttrId2TloId(AttrId), (short)tAttributeIds.enAttrVarHandling), _enOnOfflineIdx) as CAttrVarHandling;
								if (varFree != null)
								{
									if ((varFree.GetValue() & eHandling.ReadOnline) == 0)
									{
										_enAttrFlags &= ~tAttributeFlags.AttributeChanged;       // Reset AttributChanged
										_enParamFlags &= ~(tParamFlags.Dirty | tParamFlags.Changed);         // Reset Dirty + Changed
										_enParamFlags &= ~(tParamFlags.LinkedOffline | tParamFlags.UpdateNeed); // Reset LinkedOffline + UpdateNeeded
										return;
									}
								}
							}
						}
						else
						{
							// Active read of variables.
							short[] ai = RdHdlCmd.ReadVarIds;
							// Counters are raised before the request is queued, so Reading and
							// Writing are already set on those variables and their own calculation
							// skips a second request.
							for (int i = 0; i < ai.Length; ++i)
							{
								CAttrVarValue avv = thisVar.DataBase.GetAttrVarValue(eOnOfflineIdx.offline, ai[i]);
								if (avv != null)
								{     // Start to read
									avv.ReadActiveInc();
								}
							}
							if (RdHdlCmd.WriteVarIds != null)
							{
								for (int i = 0; i < RdHdlCmd.WriteVarIds.Length; ++i)
								{
									CAttrVarValue avv = thisVar.DataBase.GetAttrVarValue(eOnOfflineIdx.offline, RdHdlCmd.WriteVarIds[i]);
									if (avv != null)
									{     // Start to write
										avv.WriteActiveInc();
									}
								}
							}
							thisVar.DataBase.AddReadTransactionRequest(new CCmdQueueItem(thisVar.DataBase, RdHdlCmd)); // Enqueue a readhandling request.
						}     // else
					}            // if dirty, updating or dynamic
				}               // if not reading or writing
			} // else
		}                  //AttributeCalculation()

		//! Callback aller Observer aufrufen. Interne Anforderung durch das Modul CDataBaseService.
		public void CallUpdate() //! Receiver compatible interface
		{
			FireUpdate();
		}

		//! Inkrementiert den internen aktiv Ref.-Zaehler fuer die Wandlung/Umwandlung aller abhaengigen Werte und der CalcList.
		public void ReadActiveInc()
		{
			int i;
			// Only the step from 0 to 1 sets Reading, e.g. two calls leave the counter at 2 with
			// the flag set once.
			_iActiveReadCounter = (i = _iActiveReadCounter) + 1;
			if (i == 0) _enParamFlags |= tParamFlags.Reading;       // First time read. Something is to be read.  
		}

		//! Dekrementiert den internen aktiv Ref.-Zaehler fuer die Wandlung/Umwandlung aller abhaengigen Werte und der CalcList.
		public void ReadActiveDec()
		{
			// Never goes below zero; the step from 1 to 0 clears Reading and extra calls at zero
			// do nothing.
			if (_iActiveReadCounter > 0)
				if ((_iActiveReadCounter = _iActiveReadCounter - 1) == 0) _enParamFlags &= ~tParamFlags.Reading;
		}

		//! Increases write refcounter
		public void WriteActiveInc()
		{
			int i;
			_iActiveWriteCounter = (i = _iActiveWriteCounter) + 1;
			if (i == 0) _enParamFlags |= tParamFlags.Writing;       // First time. Something is to be written.  
		}

		//! Decreases write refcounter
		public void WriteActiveDec()
		{
			// Same rule as ReadActiveDec, for the Writing flag.
			if (_iActiveWriteCounter > 0)
				if ((_iActiveWriteCounter = _iActiveWriteCounter - 1) == 0) _enParamFlags &= ~tParamFlags.Writing;
		}

		// Mark as dirty or DirtyOffline.
		public virtual void MarkDirty()
		{
			_enAttrFlags |= tAttributeFlags.AttributeChanged;

			// Update correct Dirty- or DirtyOffline-Bit
			if (OnOffline == eOnOfflineIdx.online)
			{
				// OnlineTable - default handling.
				_enParamFlags |= tParamFlags.Changed;        // Change ParameterFlags.
				_enParamFlags |= tParamFlags.UpdateNeed;       // Update this TLO. 
			}
			else
			{
				// OfflineTable - special handling.
				_enParamFlags |= tParamFlags.Dirty; // OfflineTableSpecific
				_enParamFlags |= tParamFlags.LinkedOffline;    // Notify TLO's data stored in online.
				// In the offline table only value attributes notify their observers right away;
				// online marking notifies no one here.
				if (this is CAttrVarValue)
				{
					FireUpdate();
				}
			}
		}

		//! Neuberechnung der Flags dieses Attributinhalts.
		public void Recalc()
		{
			// Observers are called only when this calculation cleared an AttributeChanged bit that
			// was set before.
			bool bTooOldFlags = ((_enAttrFlags & tAttributeFlags.AttributeChanged) != 0);
			AttributeCalculation();
			// Recalc on itselves and its children
			if (bTooOldFlags && ((_enAttrFlags & tAttributeFlags.AttributeChanged) == 0))
			{
				CallUpdate();   // Send if flags were too old and they are not touched anymore.
			}
		}

		// Take action when first observer subscribes its interest or when some client wishes to enter scope (for Conditional Technology.)
		// Conditional techology on CM940 requires serious On-Line-only/Off-Line Views handling, and data caching based on conditions.
		public virtual void EnterScope(tChangeScopeCallback callBack)
		{
			if (callBack != null)
				callBack(eChangeScopeStatus.NoError);
		}

		// Take action when attribute's last subscriber unsubscribes its interest or when some other client request its attributes could be cashed. (for Conditional Technology.)
		// Conditional techology on CM940 requires serious On-Line-only/Off-Line Views handling, and data caching based on conditions.
		public virtual void ExitScope(tChangeScopeCallback callBack)
		{
			if (callBack != null)
				callBack(eChangeScopeStatus.NoError);
		}

		//! Get the Attributc ID (idx in tdd of CAttr implementing class, including TLO id - 16bits)
		public int AttrId
		{
			get { return _iAttrIdx; }
		}

		//! Get/Set whether this TLO instance is in an OnLine or OffLine View on ConditionalTechnology.
		public eOnOfflineIdx OnOffline
		{
			get { return _enOnOfflineIdx; }
			set
			{
				_enOnOfflineIdx = value;
				// SingleStorage or Irrelevant attributes keep their parameter flags when their
				// table changes.
				if ((_enParamFlags & (tParamFlags.SingleStorage | tParamFlags.Irrelevant)) == 0)
				{
					// Online keeps only the listed bits and offline clears exactly those bits, so
					// the two masks are complements.
					if (value == eOnOfflineIdx.online)
					{
						// Initialize flags at first time.
						_enParamFlags &= tParamFlags.Changed | tParamFlags.Hiding | tParamFlags.UpdateNeed | tParamFlags.EditDisplay | tParamFlags.Dynamic | tParamFlags.OnlineOnly;
					}
					else
					{
						// Initialize flags at first time.
						_enParamFlags &= ~(tParamFlags.Changed | tParamFlags.Hiding | tParamFlags.UpdateNeed | tParamFlags.EditDisplay | tParamFlags.Dynamic | tParamFlags.OnlineOnly);
					}
				}
			}
		}

		//! True if this TLO instance is/can be 'constant' = not changing at all. Majority of DD attributes, including static strings, are constant.
		public bool Constant
		{
			get { return (_enAttrFlags & tAttributeFlags.Constant) != 0; }
			set
			{
				if (value)
				{
					_enAttrFlags |= tAttributeFlags.Constant;
				}
				else
				{
					_enAttrFlags &= ~tAttributeFlags.Constant;
				}
			}
		}

		//! Gets/Sets reference to an instance of CDataBase  (= reference to a database for the used DD)
		public CDataBase DataBase
		{
			get
			{
				return _dataBase;
			}
			set
			{
				_dataBase = value;
			}
		}

		//! property Dirty
		public bool DirtyOnline
		{
			get
			{
				return (_enParamFlags & tParamFlags.Dirty) != 0;
			}
			set
			{
				if (value) _enParamFlags |= tParamFlags.Dirty;
				else _enParamFlags &= ~tParamFlags.Dirty;
			}
		}
		// property UnsynchronizedStorage
		public bool UnsynchronizedStorages
		{
			get
			{
				return (_enParamFlags & tParamFlags.UnsynchronizedStorages) != 0;
			}
			set
			{
				if (value) _enParamFlags |= tParamFlags.UnsynchronizedStorages;
				else _enParamFlags &= ~tParamFlags.UnsynchronizedStorages;
			}
		}
		// property SingleStorage
		public bool SingleStorage
		{
			get
			{
				return (_enParamFlags & tParamFlags.SingleStorage) != 0;
			}
			set
			{
				if (value) _enParamFlags |= tParamFlags.SingleStorage;
				else _enParamFlags &= ~tParamFlags.SingleStorage;
			}
		}

		//! Methode zum Ausfuehren der Observer Callbacks
		protected void FireUpdate()
		{
			// Vorsicht beim reentranten Treiber.
			lock (_alObsCallBack.SyncRoot)
			{
				// Callbacks run under the list lock, so another thread that adds or removes an
				// observer waits until all callbacks return.
				for (int i = 0; i < _alObsCallBack.Count; i++)
				{
					tObserverCallBack observer = _alObsCallBack[i] as tObserverCallBack;
					if (observer != null)
					{
						try
						{
							observer(this, AttributeFlags, ParamFlags, (int)_alAttrId[i], _enOnOfflineIdx);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		//! Test to know if the TLO is eligible to AttributeCalculation().
		// Those types of TLOs are excluded because they are stored internally in CCmdQueueItem. If computing here as well, inaccurate flagging results.
		private bool SelfCalculated()
		{
			return this is CAttrVarUnit
							|| this is CAttrVarValidity
							|| this is CAttrVarHandling
							|| this is CAttrVarEnums
							|| this is CAttrVarLabelRef
							|| this is CAttrVarLabelEnum
							|| this is CAttrMenuValidity
							|| this is CAttrMethodValidity;
		}
	}
}
