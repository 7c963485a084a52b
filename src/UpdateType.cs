namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// The Tipo of td1_packupdate: 0 and 1 are data packages read from the file at PathPack, 2 is
    /// the software package, kept in the Aggiornamento blob.
    /// </summary>
    public enum UpdateType
    {
        Dati = 0,
        DatiSecondari = 1,
        Software = 2
    }
}
