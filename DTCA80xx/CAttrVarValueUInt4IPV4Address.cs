/*
 * Keeps an IPv4 address as a UInt32 whose memory bytes are the address octets, and shows it in
 * dotted form. String input goes through ParseIPV4Address, which packs IPAddress.GetAddressBytes
 * with BitConverter.ToUInt32. GetValueString turns the number back through the IPAddress
 * constructor. GetValueBytes and SetValueBytes use BitConverter directly without RevertByteArray,
 * so buffer bytes keep the octet order. CheckValueRange parses the value and compares the bounds
 * with the length of its dotted text.
 */
using System;
using System.Linq;
using System.Text;
using Types;
using System.Net;

namespace DeviceDriver
{
    /// <summary>
    /// store a unsigned 4 byte value acting as IPV4 address
    /// </summary>
    public class CAttrVarValueUInt4IPV4Address : CAttrVarValue, IParamValueStringAscii
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt4IPV4Address(UInt32 Value) : base(Value) { }
        /// <summary>
        /// This constructor goes through ValueSetValue, so a string that cannot be parsed leaves
        /// the value at 0.
        /// </summary>
        public CAttrVarValueUInt4IPV4Address(string Value) : base(0) { ValueSetValue(Value) ; }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt4IPV4Address(CAttrVarValueUInt4IPV4Address src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt4IPV4Address(this);
        }
        public override void ValueSetValue(object value)
        {
            //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
            //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
            if (Constant == false)
            {
                UInt32 ui32NewValue = 0;
                
                // Only an actual UInt32 is taken as a number; any other object, including UInt16
                // or Byte, is parsed from its ToString text.
                if (value is UInt32)
                {
                    ui32NewValue = Convert.ToUInt32(value);
                }
                else
                {
                    try{
                        // A parse failure is swallowed, so the new value stays 0 and still
                        // replaces the old one.
                        ui32NewValue = ParseIPV4Address(value.ToString());
                    }
                    catch{
                    }
                }
                
                // The flag is set only when the new address differs from the stored one.
                if (Convert.ToUInt32(_value) != ui32NewValue)
                    _bValueChanged = true;

                _value = ui32NewValue;
            }

        }
        public override int ByteSize
        {
            get { return 4; }
        }
        public override byte[] GetValueBytes()
        {            
            UInt32 ip = Convert.ToUInt32(_value);
            // Without RevertByteArray, a little-endian machine yields the octets in order, such as
            // 192, 168, 1, 10.
            byte[] ctlIpAdd = BitConverter.GetBytes(ip);
            return ctlIpAdd;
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
                    // Reading straight from iStartIndex with BitConverter mirrors GetValueBytes,
                    // so a round trip keeps the address.
                    UInt32 ui32NewValue = BitConverter.ToUInt32(bytes, iStartIndex);
                    if (Convert.ToUInt32(_value) != ui32NewValue)
                        _bValueChanged = true;
                    _value = ui32NewValue;
                }
                // The index advances even for a Constant attribute, so later fields stay aligned.
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;

        }
        public override string GetValueString()
        {
            // new IPAddress(long) takes the lowest byte as the first octet, so 0x0A01A8C0 prints
            // as 192.168.1.10.
            return (new IPAddress(Convert.ToUInt32(_value))).ToString();
        }

        public byte[] GetValue()
        {
            // Returns null; the address is read through GetValueString or GetValueBytes.
            return null;
        }

        public int GetLength()
        {
            // Returns 0 whatever address is stored.
            return 0;
        }

        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // Strings are admitted alongside unsigned integers because ValueSetValue parses
            // anything that is not a UInt32.
            return newType == typeof(string) || newType == typeof(UInt32) || newType == typeof(UInt16) || newType == typeof(Byte);
        }

        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            UInt32 ui32Value = 0;

            try
            {
                // Every value is parsed from its text; an IPAddress.Parse failure makes the result
                // false.
                ui32Value = ParseIPV4Address(value.ToString());
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                UInt32 ui32TmpLowerRange = Convert.ToUInt32(lowerRange.GetValueAnyType());
                bRetVal = ui32TmpLowerRange <= new IPAddress(ui32Value).ToString().Length;
            }

            if (bRetVal == true && upperRange != null)
            {
                UInt32 ui32TmpUpperRange = Convert.ToUInt32(upperRange.GetValueAnyType());
                bRetVal = ui32TmpUpperRange >= new IPAddress(ui32Value).ToString().Length;
            }

            return bRetVal;
        }

        private UInt32 ParseIPV4Address(String sIPAddr)
        {
            // IPAddress.Parse throws FormatException on invalid text; both callers catch it.
            IPAddress pIPAddr = IPAddress.Parse(sIPAddr);
            byte[] ctlIpAdd = pIPAddr.GetAddressBytes();
            return BitConverter.ToUInt32(ctlIpAdd, 0);
        }
    }
 
}
