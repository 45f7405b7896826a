namespace VelraTro.Security.Hardware.ZKT.Abstractions
{
    /// <summary>
    /// Gives the binders that read terminal bodies into the services' parameters.
    /// </summary>
    public interface IModelBinderFactory : VelraTro.Security.IModelBinderFactory
    {
    }
}
