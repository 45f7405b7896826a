/*
 * Lists the device command kinds, numbered 0 to 11, each with a CommandText attribute holding the
 * literal words of the command and a Description attribute holding a human-readable label.
 */
using System.ComponentModel;

namespace VelraTro.Security.Hardware.ZKT
{
    public enum CommandType
    {
        /// <summary>
        /// Update, Delete and Query share the DATA prefix and differ only in the second word of
        /// their CommandText.
        /// </summary>
        [Description("UPDATA 子命令")]
        [CommandText("DATA UPDATE")]
        Update = 0,

        [Description("DELETE 子命令")]
        [CommandText("DATA DELETE")]
        Delete = 1,

        [Description("QUERY 子命令")]
        [CommandText("DATA QUERY")]
        Query = 2,

        [Description("CLEAR 命令")]
        [CommandText("CLEAR")]
        Clear = 3,

        [Description("检查数据更新")]
        [CommandText("CHECK")]
        Check = 4,

        [Description("检查并传送新数据")]
        [CommandText("LOG")]
        Log = 5,

        [Description("考勤数据自动校对功能")]
        [CommandText("VERIFY SUM")]
        Verify = 6,

        [Description("设置客户端的选项")]
        [CommandText("SET OPTION")]
        Set = 7,

        [Description("客户端重新刷新选项")]
        [CommandText("RELOAD OPTION")]
        Reload = 8,

        [Description("发送客户端的信息到服务器")]
        [CommandText("INFO")]
        Info = 9,

        [Description("远程控制")]
        [CommandText("CONTROL DEVICE")]
        Control = 10,

        [Description("REBOOT 命令")]
        [CommandText("REBOOT")]
        Reboot = 11,
    }
}
