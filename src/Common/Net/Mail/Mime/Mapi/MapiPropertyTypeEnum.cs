/*
 * Represents a MAPI property identity as a property ID, a flag for long IDs, a data type and a
 * display text, all set once by the private constructor, so instances come only from inside the
 * class. Equality and the == operator compare the ID, the long flag and the data type. Ordering
 * compares only the ID and then the long flag, so two values that differ only in data type sort as
 * equal but are not Equal.
 */
using System;

namespace PellaLor.Common.Net.Mail.Mime.Mapi
{
    public sealed partial class MapiPropertyTypeEnum : IEquatable<MapiPropertyTypeEnum>, IComparable<MapiPropertyTypeEnum>
    {
        private MapiPropertyTypeEnum(uint propertyID, bool isLongPropertyID, MapiDataTypeEnum dataType, string description)
        {
            _propertyID = propertyID;
            _isLongPropertyID = isLongPropertyID;
            _dataType = dataType;
            _description = description;
        }

        public int FullPropertyValue
        {
            get
            {
                // Puts the property ID in the high 16 bits and the data type in the low bits, so
                // ID 0x0037 with type 0x001F gives 0x0037001F. The sum is built as a long, and
                // Convert.ToInt32 throws OverflowException once it passes int.MaxValue, which
                // happens for any ID of 0x8000 or above.
                return Convert.ToInt32((Convert.ToInt64(_propertyID) << 16) + (int)_dataType);
            }
        }

        public string ToMapiHex()
        {
            return ToMapiHex(_dataType);
        }

        public string ToMapiHex(MapiDataTypeEnum datatype)
        {
            // Each part is padded to four lowercase hex digits, so ID 0x37 with type 0x1F gives
            // "0x0037001f"; an ID past 0xFFFF prints more than four digits.
            return string.Format("0x{0:x4}{1:x4}", _propertyID, (int)datatype);
        }

        public override string ToString()
        {
            return _description;
        }

        public static bool operator ==(MapiPropertyTypeEnum a, MapiPropertyTypeEnum b)
        {
            // ReferenceEquals keeps this operator from calling itself; two nulls compare equal and
            // a single null compares unequal.
            return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
        }

        public static bool operator !=(MapiPropertyTypeEnum a, MapiPropertyTypeEnum b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            MapiPropertyTypeEnum other = obj as MapiPropertyTypeEnum;
            return other != null && Equals(other);
        }

        public bool Equals(MapiPropertyTypeEnum obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            return obj._isLongPropertyID == _isLongPropertyID && obj._propertyID == _propertyID && obj._dataType == _dataType;
        }

        public override int GetHashCode()
        {
            // Hashing only the ID stays consistent with Equals, because values that are Equal
            // always share an ID.
            return _propertyID.GetHashCode();
        }

        public int CompareTo(MapiPropertyTypeEnum other)
        {
            // A null other throws NullReferenceException when its fields are read.
            return CompareTo(other._propertyID, other._isLongPropertyID);
        }

        private int CompareTo(uint propertyID, bool isLongPropertyID)
        {
            // The ID decides first and the long flag breaks ties, with false sorting before true.
            int result = _propertyID.CompareTo(propertyID);
            if (result == 0)
            {
                result = _isLongPropertyID.CompareTo(isLongPropertyID);
            }
            return result;
        }
    }
}
