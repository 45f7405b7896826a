using System;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// Keeps a property out of the command text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class CommandIgnoreAttribute : Attribute
    {
    }
}
