namespace BelvaTro.Server.Services
{
    /// <summary>
    /// A till's entry in the client file.
    /// </summary>
    public class XmlClientData
    {
        public string ClientCode { get; set; }
        public string DefDB { get; set; }
        public string Application { get; set; }
        public bool Active { get; set; }
    }
}
