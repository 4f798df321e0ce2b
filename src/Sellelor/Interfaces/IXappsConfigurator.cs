namespace Sellelor.Interfaces
{
    public interface IXappsConfigurator
    {
        /// <summary>
        /// Takes no input; all settings come from the implementation.
        /// </summary>
        void Config();
    }
}
