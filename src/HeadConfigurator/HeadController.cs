namespace HeadConfigurator
{
    /// <summary>
    /// One uCIU head controller and the LO it is paired with.
    /// </summary>
    public class HeadController
    {
        public string Model { get; set; }

        public string VisaAddress { get; set; }

        public Lo Lo { get; set; }
    }
}
