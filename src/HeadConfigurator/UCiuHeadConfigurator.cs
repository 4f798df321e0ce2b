using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace HeadConfigurator
{
    /// <summary>
    /// Writes the uCIU head controllers, each with its LO, to one XML file.
    /// </summary>
    public class UCiuHeadConfigurator
    {
        private readonly string path;

        public UCiuHeadConfigurator(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The whole list is taken before the file is opened, so a layout or pairing error thrown
        /// by a lazy generator leaves the file as it was.
        /// </summary>
        public void Config(IEnumerable<HeadController> heads)
        {
            var headList = heads.ToList();

            using (var writer = new StreamWriter(path, false))
            {
                new XmlSerializer(typeof(List<HeadController>)).Serialize(writer, headList);
            }
        }
    }
}
