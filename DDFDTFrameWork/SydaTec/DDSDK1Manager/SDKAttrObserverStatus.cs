/*
 * Maps an attribute's parameter flags to one display status and publishes it, on the initial
 * update with the module data and on each later update. Before mapping, the flags are masked by
 * access type: host access keeps only the valid, online, adjusted, exratio, device and uploaded
 * bits, and any other access clears exactly those bits. The chosen status is stored in
 * _enStatusType, whose value is read back both for the intentional toggle and when a simulating
 * case chooses nothing new.
 */
using Types;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverStatus : SDKAttrObserver
    {
        /// <summary>
        /// Holds the last status returned. It starts at None and carries state between calls only
        /// where a branch below does not overwrite it.
        /// </summary>
        private enumSDKObserverStatusType _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeNone;

        public SDKAttrObserverStatus()
        {

        }

        protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enParamFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (AccessType == enumSDKAccessType.enumSDKAccessTypeHost)
            {
                // Host access keeps only these six bits; the else branch clears the same six.
                enParamFlags &= (tParamFlags.FLAGS_VALID | tParamFlags.FLAGS_ONLINE | tParamFlags.FLAGS_ADJUSTED | tParamFlags.FLAGS_EXRATIO | tParamFlags.FLAGS_DEVICE | tParamFlags.FLAGS_UPLOADED);
            }
            else 
            {
                enParamFlags &= ~(tParamFlags.FLAGS_VALID | tParamFlags.FLAGS_ONLINE | tParamFlags.FLAGS_ADJUSTED | tParamFlags.FLAGS_EXRATIO | tParamFlags.FLAGS_DEVICE | tParamFlags.FLAGS_UPLOADED);
            }

            Update(ModuleData, GetSDKStatusType(enParamFlags));
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enParamFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (AccessType == enumSDKAccessType.enumSDKAccessTypeHost)
            {
                enParamFlags &= (tParamFlags.FLAGS_VALID | tParamFlags.FLAGS_ONLINE | tParamFlags.FLAGS_ADJUSTED | tParamFlags.FLAGS_EXRATIO | tParamFlags.FLAGS_DEVICE | tParamFlags.FLAGS_UPLOADED);
            }
            else 
            {
                enParamFlags &= ~(tParamFlags.FLAGS_VALID | tParamFlags.FLAGS_ONLINE | tParamFlags.FLAGS_ADJUSTED | tParamFlags.FLAGS_EXRATIO | tParamFlags.FLAGS_DEVICE | tParamFlags.FLAGS_UPLOADED);
            }
            Update(GetSDKStatusType(enParamFlags));
        }

        /// <summary>
        /// Checks the flags in priority order, and the first match wins: bad, then simulating, then
        /// out of range or exratio, then intentional, then multi-use or adjusted, otherwise none.
        /// For example, flags with both bad and simulating give Bad.
        /// </summary>
        private enumSDKObserverStatusType GetSDKStatusType(tParamFlags iFlags)
        {
            if ((iFlags & tParamFlags.FLAGS_BAD) != 0)
            {
                _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeBad;
            }
            else if ((iFlags & tParamFlags.FLAGS_SIMULATING) != 0)
            {
                // Under non-host access, simulating combined with intentional leaves the previous
                // status unchanged and returns it again.
                if (((iFlags & tParamFlags.FLAGS_INTENTIONAL) == 0) || (AccessType == enumSDKAccessType.enumSDKAccessTypeHost))
                {
                    _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeSimulated;
                }
            }
            else if (((iFlags & tParamFlags.FLAGS_OUTOFRANGE) != 0)
              || ((iFlags & tParamFlags.FLAGS_EXRATIO) != 0))
            {
                _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeWarning;
            }
            else if ((iFlags & tParamFlags.FLAGS_INTENTIONAL) != 0)
            {
                //toggle on each update
                if (this._enStatusType != enumSDKObserverStatusType.enumSDKObserverStatusTypeIntentional)
                {
                    // Consecutive intentional updates alternate Intentional, IntentionalOff,
                    // Intentional. Any other previous status switches to Intentional first.
                    this._enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeIntentional;
                }
                else
                {
                    this._enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeIntentionalOff;
                }
            }
            else if ( ((iFlags & tParamFlags.FLAGS_MULTIUSE) != 0) || ((iFlags & tParamFlags.FLAGS_ADJUSTED) != 0) )
            {
                _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeMulitUse;
            }
            else
            {
                _enStatusType = enumSDKObserverStatusType.enumSDKObserverStatusTypeNone;
            }

            return _enStatusType;
        }
    }
}
