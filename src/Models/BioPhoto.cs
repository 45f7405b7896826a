/*
 * Biometric photo record pairing a Pin with a file name, a BiometricType, a size and text content.
 */
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class BioPhoto : IHardwareEntity
    {
        public string Pin { get; set; }

        public string FileName { get; set; }

        public BiometricType Type { get; set; }

        public int Size { get; set; }

        public string Content { get; set; }
    }
}
