namespace PellaLor.Common.Net.Mail.Mime.Mapi
{
    public sealed partial class MapiPropertyTypeEnum
    {
        private readonly uint _propertyID;
        private readonly bool _isLongPropertyID;
        private readonly MapiDataTypeEnum _dataType;
        private readonly string _description;

        // The published MAPI property IDs and types.
        public static readonly MapiPropertyTypeEnum PidTagSenderAddressType = new MapiPropertyTypeEnum(0x0C1E, false, MapiDataTypeEnum.PtypString, "PidTagSenderAddressType");
        public static readonly MapiPropertyTypeEnum PidTagInternetMessageId = new MapiPropertyTypeEnum(0x1035, false, MapiDataTypeEnum.PtypString, "PidTagInternetMessageId");
        public static readonly MapiPropertyTypeEnum PidTagAttributeSystem = new MapiPropertyTypeEnum(0x10F5, false, MapiDataTypeEnum.PtypBoolean, "PidTagAttributeSystem");
        public static readonly MapiPropertyTypeEnum PidTagSearchKey = new MapiPropertyTypeEnum(0x300B, false, MapiDataTypeEnum.PtypBinary, "PidTagSearchKey");
        public static readonly MapiPropertyTypeEnum PidTagSmtpAddress = new MapiPropertyTypeEnum(0x39FE, false, MapiDataTypeEnum.PtypString, "PidTagSmtpAddress");
        public static readonly MapiPropertyTypeEnum PidTagAddressBookEntryId = new MapiPropertyTypeEnum(0x663B, false, MapiDataTypeEnum.PtypBinary, "PidTagAddressBookEntryId");
        public static readonly MapiPropertyTypeEnum PidTagPublicFolderProxyRequired = new MapiPropertyTypeEnum(0x671F, false, MapiDataTypeEnum.PtypBoolean, "PidTagPublicFolderProxyRequired");
    }
}
