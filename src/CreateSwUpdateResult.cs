namespace BelvaTro.Server.Business
{
    /// <summary>
    /// The outcome of CreateSwFile and its message.
    /// </summary>
    public class CreateSwUpdateResult
    {
        public CreateSwUpdateResult(bool esito, string messaggio)
        {
            Esito = esito;
            Messaggio = messaggio;
        }

        public bool Esito { get; private set; }
        public string Messaggio { get; private set; }
    }
}
