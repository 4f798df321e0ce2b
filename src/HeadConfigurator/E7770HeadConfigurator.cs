using System.Xml.Linq;

namespace HeadConfigurator
{
    /// <summary>
    /// Writes the head configuration of the E7770 model: the head, DUT IF and channel card counts.
    /// </summary>
    public class E7770HeadConfigurator
    {
        private readonly string path;

        public E7770HeadConfigurator(string path)
        {
            this.path = path;
        }

        public void Config(int numHeads, int numDutIfs, int numDevicesPerChannelCard)
        {
            new XDocument(
                new XElement("HeadConfiguration",
                    new XElement("NumHeads", numHeads),
                    new XElement("NumDutIfs", numDutIfs),
                    new XElement("NumDevicesPerChannelCard", numDevicesPerChannelCard)))
                .Save(path);
        }
    }
}
