/*
 * Empty marker type used to locate the assembly that AddZKT scans.
 */
namespace VelraTro.Hardware.ZKT
{
    internal class ThisAssembly
    {
    }
}
