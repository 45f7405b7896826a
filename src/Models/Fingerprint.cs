using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    /// <summary>
    /// Fingerprint
    /// </summary>
    public class Fingerprint : Face
    {

    }
}
