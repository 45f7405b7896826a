/*
 * Attaches one or more command text strings to a property or field; derived classes inherit it.
 */
using System;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// 命令注解
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class CommandTextAttribute : Attribute
    {
        public string Text { get; }

        public CommandTextAttribute(string text) => Text = text;
    }
}
