using System.Xml.Serialization;

namespace Sellelor
{
    /// <summary>
    /// Switch routing document that BaseSwitchConfigurator.SerializeDocument writes with
    /// XmlSerializer: the switch driver reference and the transmit and receive port routes.
    /// </summary>
    public class S9100A_Switching
    {
        public S9100A_SwitchingAssemblyRef AssemblyRef { get; set; }

        public Port[] TxPorts { get; set; }

        public Port[] RxPorts { get; set; }
    }

    public class S9100A_SwitchingAssemblyRef
    {
        public string resource { get; set; }

        public string urn { get; set; }

        public string systemtype { get; set; }
    }

    public class Port
    {
        public PortClientPort ClientPort { get; set; }

        public string HeadPath { get; set; }

        public string SwitchIn { get; set; }

        public string SwitchOut { get; set; }
    }

    /// <summary>
    /// Client port numbers, written in the document as the number itself.
    /// </summary>
    public enum PortClientPort
    {
        [XmlEnum("0")]
        Item0,

        [XmlEnum("1")]
        Item1,

        [XmlEnum("2")]
        Item2,

        [XmlEnum("3")]
        Item3,

        [XmlEnum("8")]
        Item8,

        [XmlEnum("9")]
        Item9,

        [XmlEnum("10")]
        Item10,

        [XmlEnum("12")]
        Item12,

        [XmlEnum("14")]
        Item14,

        [XmlEnum("15")]
        Item15,

        [XmlEnum("16")]
        Item16,

        [XmlEnum("17")]
        Item17,

        [XmlEnum("18")]
        Item18,

        [XmlEnum("19")]
        Item19,

        [XmlEnum("20")]
        Item20,

        [XmlEnum("21")]
        Item21
    }
}
