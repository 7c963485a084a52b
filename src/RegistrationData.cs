namespace BelvaTro.Server.Services.Beans
{
    /// <summary>
    /// The licence holder as the licence file gives it. The licence holds no shorter name, so
    /// DescrizioneBreve is the company too.
    /// </summary>
    public class RegistrationData
    {
        public RegistrationData(string company, string userCode, string licNum, string expDate)
        {
            Descrizione = company;
            DescrizioneBreve = company;
            Codice = userCode;
            NumeroLicenze = licNum;
            DataScadenza = expDate;
        }

        public string Codice { get; private set; }
        public string Descrizione { get; private set; }
        public string DescrizioneBreve { get; private set; }
        public string NumeroLicenze { get; private set; }
        public string DataScadenza { get; private set; }
    }
}
