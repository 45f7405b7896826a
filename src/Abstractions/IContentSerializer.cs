namespace VelraTro.Security.Hardware.ZKT.Abstractions
{
    /// <summary>
    /// The serializer of terminal bodies: JSON for IJsonEntity types, the device text format for
    /// the rest.
    /// </summary>
    public interface IContentSerializer : VelraTro.Security.IContentSerializer
    {
    }
}
