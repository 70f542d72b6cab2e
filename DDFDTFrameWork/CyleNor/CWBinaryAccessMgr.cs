/*
 * Passes binary data between callers and ICWBinaryObject instances, converting numeric values
 * between host byte order and the configured device byte order. Non-numeric objects pass through
 * unchanged, and the same check runs on both reads and writes.
 */
using System;
using ZenbeFen.BaseDefinitions;

namespace CyleNor
{
  public class CWBinaryAccessMgr: ICWBinaryDataAccessMgr
  {
    /// <summary>
    /// Default false means device data is treated as big-endian, so on a little-endian host every
    /// numeric value is byte-reversed.
    /// </summary>
    bool _bIsLittleEndian = false;

    #region CTOR
    public CWBinaryAccessMgr()
    {
    }
    #endregion

    #region ICWBinaryDataAccessMgr implementation
    public byte[] ReadBinaryData(ICWBinaryObject pDataObject)
    {
      byte[] byteArray = pDataObject.ReadBinaryData();
      if (pDataObject.IsNumeric == true)
      {
        // The bytes are reversed only when host order differs from the configured order; on a
        // matching host the array is returned as read.
        if(BitConverter.IsLittleEndian != _bIsLittleEndian)
         BaseFunctions.ReverseByteArray(byteArray);
      //Swap byte order from DTM format to PC format
      }
      return byteArray;
    }

    public void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray)
    {
      if (pDataObject.IsNumeric == true)
      {
        // The swap acts on the caller's array before it is written, turning host order into device
        // order.
        if(BitConverter.IsLittleEndian != _bIsLittleEndian)
          BaseFunctions.ReverseByteArray(ByteArray);
        //Swap byte order from PC format to DTM format
      }
      pDataObject.WriteBinaryData(ByteArray);
    }

   public void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray, bool bSetAvailable)
    {
      if (pDataObject.IsNumeric == true)
      {
        // Same conversion as the two-argument overload; the extra flag is only passed through to
        // the object.
        if(BitConverter.IsLittleEndian != _bIsLittleEndian)
          BaseFunctions.ReverseByteArray(ByteArray);
        //Swap byte order from PC format to DTM format
      }
      pDataObject.WriteBinaryData(ByteArray, bSetAvailable);
    }

    public bool IsLittleEndian
    {
      get {return _bIsLittleEndian;}
      set {
            _bIsLittleEndian = value;
          } 
    }
    #endregion
  }
}
