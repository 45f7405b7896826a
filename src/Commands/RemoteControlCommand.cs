/*
 * Builds the remote-control record for the DEVICE table; as a JSON data record it is written as
 * DEVICE followed by JSON of Auth, Cmd and Data, where Cmd is the enum member's name rather than
 * its number.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    [Table("DEVICE")]
    public class RemoteControlCommand<TData> : CommandDataRecordBase, ICommandJsonDataRecord
    {
        public DeviceAuth Auth { get; set; }

        [JsonIgnore]
        public RemoteControlCommandType CommandType { get; set; }

        [JsonProperty("Cmd")]
        public String CommandTypeText => CommandType.ToString();

        public TData Data { get; set; }
    }

    public class RemoteControlCommand : RemoteControlCommand<String>
    {
    }
}
