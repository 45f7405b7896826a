/*
 * User picture record; unlike the other models here, its Size is a string rather than an int.
 */
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class UserPic : IHardwareEntity
    {
        public string Pin { get; set; }

        public string FileName { get; set; }

        public string Size { get; set; }

        public string Content { get; set; }
    }
}
