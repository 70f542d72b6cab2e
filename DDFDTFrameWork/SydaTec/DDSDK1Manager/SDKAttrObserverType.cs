/*
 * Reports which SDK variable type an attribute value has, publishing an enumSDKVariableType on the
 * initial update with the module data and on each later update. getUpdateValue first checks that
 * the value is an IAttrVariableType, then compares its runtime type with a fixed list of attribute
 * and parameter interfaces and returns the matching enum member. Values outside that check, or
 * whose type matches no entry, give NoValue.
 */
using System;

using SDKTYPELIBLib;
using Types;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverType : SDKAttrObserver
	{
        public SDKAttrObserverType()
        {
        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            Update(ModuleData, getUpdateValue(newValue));
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            Update(getUpdateValue(newValue));
        }

        /// <summary>
        /// The result stays NoValue unless a branch below matches; the else-if chain stops at the
        /// first match.
        /// </summary>
        private enumSDKVariableType getUpdateValue(IAttributeValueBase newValue) 
        {
            enumSDKVariableType result = enumSDKVariableType.enumSDKVariableTypeNoValue;
            if (newValue is IAttrVariableType)
            {
                IAttrVariableType atrvalue = (IAttrVariableType)newValue;
                // Each branch below compares this runtime type for exact equality with the listed
                // type, unlike the is-test above. A type that derives from or implements the
                // listed one therefore does not match.
                Type type = atrvalue.GetType();
                if (type == typeof(IAttrValueBitEnum1))
                {
                    // The bit-enumeration sizes keep their size in the result: BitEnum1 maps to
                    // BitArray1, and so on up to BitEnum4 and BitArray4.
                    result = enumSDKVariableType.enumSDKVariableTypeAttributeEnumerationBitArray1;
                }
                else if (type == typeof(IAttrValueBitEnum2))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeAttributeEnumerationBitArray2;
                }
                else if (type == typeof(IAttrValueBitEnum3))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeAttributeEnumerationBitArray3;
                }
                else if (type == typeof(IAttrValueBitEnum4))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeAttributeEnumerationBitArray4;
                }
                else if (type == typeof(IAttrValueEnum1))
                {
                    // Enum1 to Enum4 map one to one onto the 1- to 4-byte enumeration types.
                    result = enumSDKVariableType.enumSDKVariableTypeEnum1ByteAttribute;
                }
                else if (type == typeof(IAttrValueEnum2))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeEnum2ByteAttribute;
                }
                else if (type == typeof(IAttrValueEnum3))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeEnum3ByteAttribute;
                }
                else if (type == typeof(IAttrValueEnum4))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeEnum4ByteAttribute;
                }
                else if (type == typeof(IAttrValueReal4))
                {
                    // Real4 maps to single precision and Real8 to double precision.
                    result = enumSDKVariableType.enumSDKVariableTypeSinglePrecisionFloatAttribute;
                }
                else if (type == typeof(IAttrValueReal8))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeDoublePrecisionFloatAttribute;
                }
                else if (type == typeof(IAttrValueIndex1))
                {
                    // All four index sizes collapse into the single IndexAttribute member, so the
                    // index size is not reported.
                    result = enumSDKVariableType.enumSDKVariableTypeIndexAttribute;
                }
                else if (type == typeof(IAttrValueIndex2))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIndexAttribute;
                }
                else if (type == typeof(IAttrValueIndex3))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIndexAttribute;
                }
                else if (type == typeof(IAttrValueIndex4))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIndexAttribute;
                }
                else if (type == typeof(IAttrValueSignedInteger1))
                {
                    // Signed integer sizes 1 to 4 each keep a member of their own.
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerSingedAttribute1;
                }
                else if (type == typeof(IAttrValueSignedInteger2))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerSingedAttribute2;
                }
                else if (type == typeof(IAttrValueSignedInteger3))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerSingedAttribute3;
                }
                else if (type == typeof(IAttrValueSignedInteger4))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerSingedAttribute4;
                }
                else if (type == typeof(IAttrValueUnsignedInteger1))
                {
                    // Unsigned integer sizes 1 to 4 also each keep a member of their own.
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerUnsigned1Attribute;
                }
                else if (type == typeof(IAttrValueUnsignedInteger2))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerUnsigned2Attribute;
                }
                else if (type == typeof(IAttrValueUnsignedInteger3))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerUnsigned3Attribute;
                }
                else if (type == typeof(IAttrValueUnsignedInteger4))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeIntegerUnsigned4Attribute;
                }
                else if (type == typeof(IParamValueDate))
                {
                    // Date, date-time, time and time-value parameters each map to their own
                    // parameter member.
                    result = enumSDKVariableType.enumSDKVariableTypeParameterDateAttribute;
                }
                else if (type == typeof(IParamValueDateTime))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeParameterDateTimeAttribute;
                }
                else if (type == typeof(IParamValueTime))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeParameterTimeAttribute;
                }
                else if (type == typeof(IParamValueTimeValue))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeParameterTimeValueAttribute;
                }
                else if (type == typeof(IParamValueStringAscii))
                {
                    // Ascii, bit, octet and packed-ascii strings are all reported as
                    // StringVisible, the same as a visible string. Only the password string gets
                    // its own member.
                    result = enumSDKVariableType.enumSDKVariableTypeStringVisibleAttribute;
                }
                else if (type == typeof(IParamValueStringBit))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeStringVisibleAttribute;
                }
                else if (type == typeof(IParamValueStringOctet))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeStringVisibleAttribute;
                }
                else if (type == typeof(IParamValueStringPackedAscii))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeStringVisibleAttribute;
                }
                else if (type == typeof(IParamValueStringPassword))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeParameterPasswordAttribute;
                }
                else if (type == typeof(IParamValueStringVisible))
                {
                    result = enumSDKVariableType.enumSDKVariableTypeStringVisibleAttribute;
                }
            }

            return result;
        }
	}
}
