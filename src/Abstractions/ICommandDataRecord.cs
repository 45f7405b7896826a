namespace VelraTro.Security.Hardware.ZKT.Abstractions
{
    /// <summary>
    /// A record whose ToString is the data part of a command text.
    /// </summary>
    public interface ICommandDataRecord
    {
    }

    /// <summary>
    /// A record written as its table name followed by its JSON.
    /// </summary>
    public interface ICommandJsonDataRecord : ICommandDataRecord
    {
    }
}
