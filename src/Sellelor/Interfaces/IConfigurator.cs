namespace Sellelor.Interfaces
{
    /// <summary>
    /// Carries the system model shared by the configurators.
    /// </summary>
    public interface IConfigurator
    {
        string SystemModel { get; set; }
    }
}
