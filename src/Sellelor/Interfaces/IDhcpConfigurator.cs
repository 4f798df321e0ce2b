namespace Sellelor.Interfaces
{
    public interface IDhcpConfigurator
    {
        /// <summary>
        /// reservationPoolSize is how many addresses are reserved from startingPoolAddress onward.
        /// </summary>
        void SetupDhcp(string interfaceAddress, string subnetMask, string startingPoolAddress, int reservationPoolSize);
    }
}
