namespace BelvaTro.Server.Services.Beans
{
    /// <summary>
    /// The machine details that a till sends, stored on its TD1_SYNC_T row.
    /// </summary>
    public class ClientData
    {
        public string SistemaOperativo { get; set; }
        public string Version { get; set; }
        public string HostName { get; set; }
        public string VersionRetail { get; set; }
        public long DB_Dimension { get; set; }
        public long Disk_Space { get; set; }
        public short NumCassa { get; set; }
    }
}
