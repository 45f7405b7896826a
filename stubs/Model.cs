// Stand-in for the platform's shared model (VelraTro.Security.Model): the entities, enums and
// requests that the library reads and writes.
using System;
using System.Collections.Generic;

namespace VelraTro.Security.Model
{
    public interface IHardwareEntity { }

    /// <summary>
    /// Marks a body that the serializer reads as JSON.
    /// </summary>
    public interface IJsonEntity { }

    /// <summary>
    /// Marks the property that receives the binary part of a body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BinaryAttribute : Attribute { }

    public enum DeviceSupportDataType
    {
        Employee,
        Person,
        Finger,
        Face,
        FingerVein,
        IdCard,
        RemoteControl,
        BlackList,
        WhiteList,
        FixedList,
    }

    /// <summary>
    /// The terminal's biometric type numbers.
    /// </summary>
    public enum BiometricType
    {
        Fingerprint = 1,
        Face = 2,
        FingerVein = 7,
        VisibleLightFace = 9,
    }

    public static class BiometricTypeExtensions
    {
        public static DeviceSupportDataType ToSupportDataType(this BiometricType type) => type switch
        {
            BiometricType.Fingerprint => DeviceSupportDataType.Finger,
            BiometricType.FingerVein => DeviceSupportDataType.FingerVein,
            _ => DeviceSupportDataType.Face,
        };
    }

    public enum AttendanceItemType
    {
        Real,
        Photo,
    }

    /// <summary>
    /// The kind of identity document on an employee; the IDCARD table holds the identity card.
    /// </summary>
    public enum IDCardType
    {
        IdCard,
        Passport,
    }

    public enum RemoteControlCommandType
    {
        OpenGate,
        CloseGate,
    }

    /// <summary>
    /// A terminal as the platform knows it; Id is its serial number.
    /// </summary>
    public class DeviceModel
    {
        public string Id { get; set; }

        public string ProducerCode { get; set; }

        public string DeviceType { get; set; }

        public string Version { get; set; }

        public List<DeviceSupportDataType> SupportDataType { get; set; } = new List<DeviceSupportDataType>();
    }

    /// <summary>
    /// A command queued for a terminal; Command is its wire text.
    /// </summary>
    public class CommandItem
    {
        public long Id { get; set; }

        public long Pin { get; set; }

        public string ProducerCode { get; set; }

        public string Model { get; set; }

        public string DeviceType { get; set; }

        public DeviceSupportDataType DataType { get; set; }

        public string Version { get; set; }

        public string Command { get; set; }

        public string FilePath { get; set; }

        public string Md5 { get; set; }

        public string Type { get; set; }

        public string Table { get; set; }

        public string Description { get; set; }
    }

    public class CommandResult
    {
        public string Sn { get; set; }

        public long Id { get; set; }

        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// The stored setting of an attendance terminal: the last point received for each log.
    /// </summary>
    public class AttendanceSetting
    {
        public DateTime? AttLogStamp { get; set; }

        public DateTime? OperLogStamp { get; set; }

        public DateTime? AttPhotoStamp { get; set; }

        public DateTime? BioDataStamp { get; set; }

        public DateTime? IDCardStamp { get; set; }
    }

    /// <summary>
    /// One raw upload as it came in.
    /// </summary>
    public class UpdateItem
    {
        public string Mothed { get; set; }

        public string Query { get; set; }

        public string Table { get; set; }

        public string Sn { get; set; }

        public DateTime Time { get; set; }

        public string Url { get; set; }

        public byte[] Body { get; set; }
    }

    public class QueryEmployeeInfo
    {
        public long Pin { get; set; }

        public string EmployeePin { get; set; }
    }

    public class DateTimeRange
    {
        public DateTime Min { get; set; }

        public DateTime Max { get; set; }
    }

    public class EmployeePhotoInfo
    {
        public long Pin { get; set; }

        public string EmployeePin { get; set; }

        public string PhotoPath { get; set; }

        public string PhotoMd5 { get; set; }

        public int FileSize { get; set; }
    }

    public class EmployeeIDCardInfo
    {
        public long Pin { get; set; }

        public string EmployeePin { get; set; }

        public IDCardType IDCardType { get; set; }

        public string IDCard { get; set; }

        public string Name { get; set; }

        public int Gender { get; set; }

        public int Nation { get; set; }

        public DateTime Birthday { get; set; }

        public string Address { get; set; }

        public string GrantOrg { get; set; }
    }

    public class EmployeeBioInfo
    {
        public long Pin { get; set; }

        public string EmployeePin { get; set; }

        public BiometricType Type { get; set; }

        public string FilePath { get; set; }

        public string FileMd5 { get; set; }

        public int FileSize { get; set; }
    }

    public class Employees
    {
        public long Pin { get; set; }

        public string EmployeePin { get; set; }

        public string Name { get; set; }

        public long CardNo { get; set; }

        public string Password { get; set; }

        public DateTime LastModifyTime { get; set; }

        public List<EmployeeFingerPrint> FingerPrints { get; set; }

        public List<EmployeeFace> Faces { get; set; }
    }

    public class EmployeeFingerPrint
    {
        public int FingerID { get; set; }

        public string Template { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class EmployeeFace
    {
        public string Template { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class AttendanceItem
    {
        public string EmployeePin { get; set; }

        public string Sn { get; set; }

        public AttendanceItemType Type { get; set; }

        public DateTime Time { get; set; }

        public DateTime RecordTime { get; set; }

        public int Status { get; set; }

        public int Verify { get; set; }

        public int Workcode { get; set; }

        public int Size { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }
    }

    public class UpdateUserItemRequest
    {
        public string Sn { get; set; }

        public string EmployeePin { get; set; }

        public string Name { get; set; }

        public int Privilege { get; set; }

        public string Password { get; set; }

        public string CardId { get; set; }

        public string Group { get; set; }

        public string TZ { get; set; }

        public int Verify { get; set; }

        public string ViceCard { get; set; }
    }

    public class VehicleItem
    {
        public string Sn { get; set; }

        public string License { get; set; }

        public int Color { get; set; }

        public DateTime LiftTime { get; set; }

        public int LiftType { get; set; }

        public string VehicleHead { get; set; }

        public string VehicleBodyName { get; set; }

        public string VehicleHeadName { get; set; }
    }

    /// <summary>
    /// The fields of a car park rtlog line.
    /// </summary>
    public class CarEvent
    {
        public DateTime Time { get; set; }

        public string Pin { get; set; }

        public string CardNo { get; set; }

        public int EventAddr { get; set; }

        public int Event { get; set; }

        public int InOutStatus { get; set; }

        public int VerifyType { get; set; }

        public long Index { get; set; }
    }

    /// <summary>
    /// A plate camera's lpr_rtdata upload.
    /// </summary>
    public class PlatePackageRequest : IJsonEntity
    {
        public List<Plate> Plates { get; set; }

        public DateTime Time { get; set; }

        public string PlatesPhoto { get; set; }
    }

    public class Plate
    {
        public string License { get; set; }

        public int PlateColor { get; set; }

        public int LetterCount { get; set; }
    }

    public class CarListItem
    {
        public string License { get; set; }
    }

    public class CarDeleteItem
    {
        public string License { get; set; }
    }

    public class DeviceAuth
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
