using System;
using System.Linq;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// attribute value of unsigned 2 Byte with offset value
    /// </summary>
    public class CAttrVarValueUInt2Offset : CAttrVarValueUInt2
    {
        private UInt16 _ushOffset = 0;

        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt2Offset(UInt16 Value, UInt16 Offset)
            : base(Value)
        {
            _ushOffset = Offset;
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt2Offset(CAttrVarValueUInt2Offset src)
            : base(src)
        {
            _ushOffset = src._ushOffset;
        }

        /// <summary>
        /// Copy the attribute value
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt2Offset(this);
        }

        public override int ByteSize
        {
            get { return 2; }
        }

        public override byte[] GetValueBytes()
        {
            // On the wire the value is the stored value minus the offset, wrapped to 16 bits.
            // Stored 5 with offset 10 gives -5 & 0xFFFF = 65531.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt16((Convert.ToInt32(_value) - _ushOffset) & 0xFFFF)));
        }

        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    // The 32-bit variable allows the sum with the offset to exceed 65535 before
                    // the mask wraps it.
                    UInt32 ui16Tmp = BitConverter.ToUInt16(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    // This is the inverse of GetValueBytes: (65531 + 10) & 0xFFFF = 5, so values
                    // round-trip through any offset.
                    UInt16 ui16NewValue = (UInt16)((ui16Tmp + _ushOffset) & 0xFFFF);
                    if (ui16NewValue != GetValue())
                        _bValueChanged = true;

                    _value = ui16NewValue;
                }
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }


    }
}
