namespace HeadConfigurator
{
    /// <summary>
    /// The LO module that feeds a head controller.
    /// </summary>
    public class Lo
    {
        public string Model { get; set; }

        public string VisaAddress { get; set; }
    }
}
