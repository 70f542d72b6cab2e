/*
 * Holds one parameter value delivered for a numeric attribute ID and tells whether it has arrived.
 * SetValue stores the value and reports whether this was the first delivery. The typed getters
 * read it through whichever value interface it implements, yielding null or -1 when it is not set
 * or is of another type.
 */
namespace DDFDTFrameWork
{
    using ZenbeFen.BaseDefinitions;
    using System;
    using System.Runtime.InteropServices;
    using Types;

    /// <summary>Helper class for parameter access</summary>
    [ComVisible(false)]
    internal class CParameterObserverHelper
    {
        /// <summary>Value member</summary>
        private object _value = null;
        /// <summary>Done member</summary>
        private bool _bDone = false;
        /// <summary>Attribute ID member</summary>
        private int _iAttrId = 0;

        /// <summary>Creates one helper object instance</summary>
        public CParameterObserverHelper(int iAttrId)
        {
            _iAttrId = iAttrId;
        }

        /// <summary>Get or set attribute ID member</summary>
        public int AttrId
        {
            get
            {
                return _iAttrId;
            }
            set
            {
                _iAttrId = value;
            }
        }

        /// <summary>Get value member</summary>
        public object Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>Get done member</summary>
        public bool Done
        {
            get
            {
                return _bDone;
            }
        }

        /// <summary>Get short tag string</summary>
        public string ShortTag
        {
            get
            {
                string tagString = null;
                IParamValueStringPackedAscii paramStr = _value as IParamValueStringPackedAscii;
                if (paramStr != null)
                {
                    // Null unless the stored value is a packed-ASCII string parameter.
                    tagString = paramStr.GetValueString();
                }
                return tagString;
            }
        }

        /// <summary>Get short address integer</summary>
        public int ShortAddress
        {
            get
            {
                // -1 is returned when no value is stored or it does not implement this interface.
                int iShortAddress = -1;
                IAttrValueUnsignedInteger1 paramUshort = _value as IAttrValueUnsignedInteger1;
                if (paramUshort != null)
                {
                    iShortAddress = paramUshort.GetValue();
                }
                return iShortAddress;
            }
        }

        /// <summary>Get device type integer</summary>
        public int DeviceType
        {
            get
            {
                int iDeviceType = -1;
                IAttrValueUnsignedInteger2 paramUshort = _value as IAttrValueUnsignedInteger2;
                if (paramUshort != null)
                {
                    // As with ShortAddress, -1 means no value or a different value type.
                    iDeviceType = paramUshort.GetValue();
                }
                return iDeviceType;
            }
        }

        /// <summary>Get deviceId integer</summary>
        public int DeviceId
        {
            get
            {
                int iDeviceId = -1;
                IAttrValueUnsignedInteger3 paramUlong = _value as IAttrValueUnsignedInteger3;
                if (paramUlong != null)
                {
                    // The getter's result is cast to int, and the same -1 default applies.
                    iDeviceId = (int)paramUlong.GetValue();
                }
                return iDeviceId;
            }
        }

        /// <summary>Set value member</summary>
        public bool SetValue(object value)
        {
            _value = value;
            // Only the first call returns true. Later calls still replace the value but return
            // false, so two calls return true and then false.
            bool bFirstSet = !_bDone;
            _bDone = true;
            return bFirstSet;
        }
    }
}
