namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// An update package waiting for a till.
    /// </summary>
    public class PackUpdate
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public UpdateType Tipo { get; set; }
        public int Dimensione { get; set; }
    }
}
