/*
 * Command record pairing a long Id and Cmd text with an integer Return value.
 */
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class DeviceCmd : IHardwareEntity
    {
        public long Id { get; set; }

        public int Return { get; set; }

        public string Cmd { get; set; }
    }
}
