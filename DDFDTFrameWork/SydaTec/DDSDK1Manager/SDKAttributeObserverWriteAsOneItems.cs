/*
 * Keeps the observer's value equal to the names of the items marked as used in a write-as-one
 * reference list. The initial update and later updates both ignore any value that is not an
 * IAttrValueReferenceList, and no update is forwarded for it. Otherwise CalculateUpdate builds a
 * string array of the used items' attribute names and hands it to the base Update overload.
 */
using ZenbeFen.Tracer;

namespace SydaTec.DDSDK1Manager
{
  /// <summary>
  /// An Observer which handles the WriteAsOneItems calculation
  /// </summary>
  public class SDKAttrObserverWriteAsOneItems : SDKAttrObserver
  {
    #region public methods
    public SDKAttrObserverWriteAsOneItems()
      : base()
    {
    }

    protected override void OnInitialUpdate(ModuleInfoType ModuleData, Types.IAttributeValueBase newValue,
      Types.tAttributeFlags byFlags,
      Types.tParamFlags enFlags,
      int iAttributeId,
      Types.eOnOfflineIdx bOnline)
    {
      if (newValue is Types.IAttrValueReferenceList)
      {
        object oValue = CalculateUpdate((Types.IAttrValueReferenceList)newValue);
        Update(ModuleData, oValue);
      }

    }

    public override void OnUpdate(Types.IAttributeValueBase newValue,
      Types.tAttributeFlags byFlags,
      Types.tParamFlags enFlags,
      int iAttributeId,
      Types.eOnOfflineIdx bOnline)
    {
      if (newValue is Types.IAttrValueReferenceList)
      {
        object oValue = CalculateUpdate((Types.IAttrValueReferenceList)newValue);
        Update(oValue);
      }
    }
    #endregion // public methods
    #region private methods

    /// <summary>
    /// Makes two passes over the list. The first counts used items so the array can be sized
    /// exactly, and the second fills it in list order. For example, four items with only items 1
    /// and 3 used give a two-element array of their names. An empty list, or one with nothing used,
    /// gives an empty array rather than null.
    /// </summary>
    private object CalculateUpdate(Types.IAttrValueReferenceList WriteAsOneList)
    {
      int iCount = WriteAsOneList.GetItemCount();
      int iNbr = 0;
      for (ushort i = 0; i < iCount; i++)
      {
        // Flags are read for the offline state when the access type is perspConfig and for the
        // online state otherwise; the second pass makes the same choice so the filled entries
        // match the count.
        Types.tListItemFlags itemFlags = WriteAsOneList.GetItem_Flags(i, DDCDeviceDriver,
          AccessType == SDKTYPELIBLib.enumSDKAccessType.perspConfig ? Types.eOnOfflineIdx.OFFLINE : Types.eOnOfflineIdx.ONLINE);
        if ((itemFlags & Types.tListItemFlags.LIF_USED) > 0)
        {
          iNbr++;
        }
      }
      string[] Values = new string[iNbr];
      iNbr = 0;
      for (ushort i = 0; i < iCount; i++)
      {
        Types.tListItemFlags itemFlags = WriteAsOneList.GetItem_Flags(i, DDCDeviceDriver,
          AccessType == SDKTYPELIBLib.enumSDKAccessType.perspConfig ? Types.eOnOfflineIdx.OFFLINE : Types.eOnOfflineIdx.ONLINE);
        if ((itemFlags & Types.tListItemFlags.LIF_USED) > 0)
        {
          string strValue = WriteAsOneList.GetItemAttribute_Name(i);
          Values[iNbr] = strValue;
          iNbr++;
        }
      }

      return Values;
    }
    #endregion // private methods
  }
}
