/*
 * Face record plus an Index; all other members come from Face.
 */
using VelraTro.Security.Abstractions;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    /// <summary>
    /// FingerVein 
    /// </summary>
    public class FingerVein : Face
    {
        public int Index { get; set; }
    }
}
