/*
 * Holds one audit trail entry while its labels and from/to values are filled in, tracking that
 * progress as four flag bits. Each setter records its flag through SetState. Once all four bits
 * are set, the base is marked complete and, if a parent helper is known, a completion job is
 * queued on that helper's job manager. An entry can become complete before it has a parent, so the
 * Parent setter queues the job at that point instead.
 */
using System;
using CyleNor;

namespace SydaTec.DDSDK1Manager
{
  internal class SDKAuditTrailData : CyleNor.PacAuditTrailData
  {
    //------------------------------------------------------------------------
    // Members------------------------------------------------------------------
    private string _strKey;
    private string _strMenuKey;
    private CompleteStates _enState;
    private SDKAuditTrailEventHelper _pParent;

    //------------------------------------------------------------------------
    // Properties--------------------------------------------------------------
    internal string Key
    {
      get { return _strKey; }
    }

    internal string MenuKey
    {
      get { return _strMenuKey; }
    }

    internal string Label
    {
      set
      {
        // Only the first label replaces the key in the display text and appends the key in
        // parentheses. For example, display "Set GAIN" with key "GAIN" and label "Gain" becomes
        // "Set Gain (GAIN) ".
        if ((_enState & CompleteStates.LabelIsSet) != CompleteStates.LabelIsSet)
        {
          _strDisplay = _strDisplay.Replace(_strKey, value);
          _strDisplay = _strDisplay + " (" + _strKey + ") ";
        }
        SetState(CompleteStates.LabelIsSet);
      }
    }

    internal string MenuLabel
    {
      set
      {
        _strDisplay = _strDisplay.Replace(_strMenuKey, value);
        SetState(CompleteStates.MenuLabelIsSet);
      }
    }

    internal string SetToValue
    {
      set
      {
        _strToValue = value;
        SetState(CompleteStates.ToValueIsSet);
      }
    }
    internal string SetFromValue
    {
      set
      {
        _strFromValue = value;
        SetState(CompleteStates.FromValueIsSet);
      }
    }

    internal SDKAuditTrailEventHelper Parent
    {
      set
      {
        _pParent = value;
        if (_enState == CompleteStates.Complete)
        {
          QueueCompleteJob();
        }
      }
    }


    //------------------------------------------------------------------------
    // Methods------------------------------------------------------------------
    internal SDKAuditTrailData(string strKey, string strMenuKey,
      string strDisplay)
      : base(strDisplay)
    {
      // This constructor has no from/to values to translate, so only the two labels remain
      // outstanding.
      InitValue(strKey, strMenuKey);
      SetState(CompleteStates.FromValueIsSet);
      SetState(CompleteStates.ToValueIsSet);
    }

    internal SDKAuditTrailData(string strKey, string strMenuKey,
      string strDisplay, string strFromValue,
      string strToValue)
      : base(strDisplay, strFromValue, strToValue)
    {
      InitValue(strKey, strMenuKey);
    }
    
    private void InitValue(string strKey, string strMenuKey)
    {
      _strKey = strKey;
      _strMenuKey = strMenuKey;
      _enState = CompleteStates.Uncomplete;
      // An empty key or menu key has nothing to look up, so its flag is set at once; with both
      // empty, the first constructor finishes complete before any parent exists.
      if (strKey == string.Empty)
      {
        SetState(CompleteStates.LabelIsSet);
      }
      if (strMenuKey == string.Empty)
      {
        SetState(CompleteStates.MenuLabelIsSet);
      }
    }

    private void SetState(CompleteStates newState)
    {
      // Bits are only added while incomplete. Complete is the OR of all four flags, so the entry
      // is finished once each has been set at least once, in any order.
      if (_enState < CompleteStates.Complete)
      {
        _enState |= newState;
      }

      if (_enState == CompleteStates.Complete)
      {
        Handle_SetComplete();
      }
    }
    private void Handle_SetComplete()
    {
      base.SetComplete();
      QueueCompleteJob();
    }

    private void QueueCompleteJob()
    {
      if (_pParent == null)
      {
        return;
      }
      _pParent.DTMModule.JobManager.QueueJob(
        new SDKJobAuditTrailComplete(0,
        new ZenbeFen.JobManager.delAsyncJobExecute(
        _pParent.ExecuteJob)));
    }

    [Flags]
    private enum CompleteStates
    {
      Uncomplete = 0,
      LabelIsSet = 1,
      MenuLabelIsSet = 2,
      ToValueIsSet = 4,
      FromValueIsSet = 8,
      Complete = 15,
    }
  }
}
