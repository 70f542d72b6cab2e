/*
 * Turns attribute values delivered by the SDK into plain objects and forwards them through the
 * base observer's Update overloads. The initial update also carries the module data. That path and
 * each later update pass the value through GetUpdateValue, turn a TimeSpan into its string form,
 * and then forward it. Only the initial path catches and traces exceptions; an exception in
 * OnUpdate propagates to its caller.
 */
using System;
using ZenbeFen.Tracer;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
  /// <summary>
  /// The Observer which handles a Value update
  /// </summary>
  public class SDKAttrObserverValue : SDKAttrObserver
  {
    #region Constructor
    public SDKAttrObserverValue() : base()
    {
    }
    #endregion //Constructor

    #region protected methods
    protected override void OnInitialUpdate(ModuleInfoType ModuleData,
      Types.IAttributeValueBase newValue,
      Types.tAttributeFlags byFlags,
      Types.tParamFlags enFlags,
      int iAttributeId,
      Types.eOnOfflineIdx byOnline)
    {

      object oValue = GetUpdateValue(newValue);
      try
      {
        // A TimeSpan of 1 hour 30 minutes, for example, is forwarded as the text "01:30:00".
        if (oValue is TimeSpan)
        {
          oValue = ((TimeSpan)oValue).ToString();
        }
        Update(ModuleData, oValue);
      }
      catch (Exception _exc)
      {
        Tracer.Exception(TRACE_MODULE.mod_AP_SDK, _exc);
      }
    }
    #endregion // protected methods

    #region public methods
    public override void OnUpdate(Types.IAttributeValueBase newValue,
      Types.tAttributeFlags byFlags,
      Types.tParamFlags enFlags,
      int iAttributeId,
      Types.eOnOfflineIdx byOnline)
    {
      object oValue = GetUpdateValue(newValue);
      if (oValue is TimeSpan)
      {
        oValue = ((TimeSpan)oValue).ToString();
      }
      Update(oValue);

    }
    #endregion //public methods

    #region private methods
    /// <summary>
    /// The tests run from the specific value interfaces to the generic IAttrValueSingleValueBase,
    /// which the earlier branches also cast to. Moving the generic test up would send strings,
    /// dates and times through GetValueAnyType instead of GetValueString. A value that matches none
    /// of the interfaces yields null, and that null is still forwarded by both callers.
    /// </summary>
    private object GetUpdateValue(Types.IAttributeValueBase newValue)
    {
      if (newValue is Types.IParamValueString)
      {
        Types.IParamValueString pNewString = (Types.IParamValueString)newValue;
        string strValue = ((Types.IAttrValueSingleValueBase)pNewString).GetValueString();
        return strValue;
      }
      else if (newValue is Types.IParamValueStringOctet || newValue is Types.IParamValueStringBit)
      {
        Types.IAttrValueSingleValueBase pNewStringOctet = newValue as Types.IAttrValueSingleValueBase;
        return pNewStringOctet.GetValueString();
      }
      else if (newValue is Types.IParamValueDateTime)
      {
        Types.IParamValueDateTime pDateTime = (Types.IParamValueDateTime)newValue;
        return ((Types.IAttrValueSingleValueBase)pDateTime).GetValueString();
      }
      else if (newValue is Types.IParamValueTime)
      {
        Types.IParamValueTime pNewTime = (Types.IParamValueTime)newValue;
        return ((Types.IAttrValueSingleValueBase)pNewTime).GetValueString();
      }
      else if (newValue is Types.IParamValueTimeValue)
      {
        Types.IParamValueTimeValue pNewTVal = (Types.IParamValueTimeValue)newValue;
        long lValue = 0;
        // Time values are returned as the raw long filled in by GetValueParts rather than as text.
        pNewTVal.GetValueParts(out lValue);
        return lValue;
      }
      else if (newValue is Types.IAttrValueSingleValueBase)
      {
        Types.IAttrValueSingleValueBase pSingleValue;
        pSingleValue = (Types.IAttrValueSingleValueBase)newValue;
        return pSingleValue.GetValueAnyType();
      }
      return null;
    }
    #endregion // private methods
  }
}
