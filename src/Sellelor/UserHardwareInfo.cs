/*
 * Mutable counts that SwitchConfigurator decrements as switches take DUT IF or head roles.
 */
namespace Sellelor
{
    public class UserHardwareInfo
    {
        public int NumDutIfs { get; set; }
        
        public int NumHeads { get; set; }
        
        public int NumDevicesPerChannelCard { get; set; }
    }
}
