/*
 * Lists operation event kinds with fixed integer codes from 0 to 32. Each member carries a
 * System.ComponentModel Description attribute that holds a Chinese display label, which can be
 * read through reflection.
 */
using System.ComponentModel;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// Every member has an explicit value, so casting an integer to this enum picks the member with
    /// that number. Renumbering or reordering members would change which member an existing stored
    /// number maps to.
    /// </summary>
    public enum OperType
    {
        [Description("开机")]
        PowerOn = 0,

        [Description("关机")]
        Shutdown = 1,

        [Description("验证失败")]
        VerifyFailed = 2,

        [Description("报警")]
        Warning = 3,

        [Description("进入菜单")]
        EntryMenu = 4,

        [Description("更改设置")]
        ChangeSetting = 5,

        [Description("登记指纹")]
        Enroll = 6,

        [Description("登记密码")]
        RegistrationPassword = 7,

        [Description("登记HID卡")]
        RegistrationHidCard = 8,

        [Description("删除用户")]
        DeleteUser = 9,

        [Description("删除指纹 ")]
        DeleteFingerprints = 10,

        [Description("删除密码")]
        DeletePassword = 11,

        [Description("删除射频卡")]
        DeleteRfCard = 12,

        [Description("清除数据")]
        ClearData = 13,

        [Description("创建MF卡")]
        CreateMfCard = 14,

        [Description("登记MF卡")]
        RegistrationMfCard = 15,

        /// <summary>
        /// RegistMfCard (16) and RegistrationMfCard (15) are separate codes despite their similar
        /// names, so keep them distinct when matching on values.
        /// </summary>
        [Description("注册MF卡")]
        RegistMfCard = 16,

        [Description("删除MF卡注册")]
        DeleteMfCardRegist = 17,

        [Description("清除MF卡内容")]
        ClearMfCard = 18,

        [Description("把登记数据移到卡中")]
        RemoveCardData = 19,

        [Description("把卡中的数据复制到机器中")]
        CardDataToMachine = 20,

        [Description("设置时间")]
        SettingTime = 21,

        [Description("出厂设置")]
        FactorySettings = 22,

        [Description("删除进出记录")]
        DeleteInOutRecord = 23,

        [Description("清除管理员权限")]
        DeleteAdminPri = 24,

        [Description("修改门禁组设置")]
        ModifyAccessControlGroupSetting = 25,

        [Description("修改用户门禁设置")]
        ModifyUserAccessControlSetting = 26,

        [Description("修改门禁时间段")]
        ModifyAccessControlPeriodSetting = 27,

        [Description("修改开锁组合设置")]
        ModifyLockGroupSetting = 28,

        [Description("开锁")]
        Unlock = 29,

        [Description("登记新用户")]
        CreateNewUser = 30,

        [Description("更改指纹属性")]
        ChangeFingerprintProperties = 31,

        /// <summary>
        /// This is the highest defined code. Casting a larger integer still yields an OperType
        /// value, but it has no name here and Enum.IsDefined returns false for it.
        /// </summary>
        [Description("胁迫报警")]
        StressWarning = 32,
    }
}
