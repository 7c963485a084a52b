namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// One chunk of an update package.
    /// </summary>
    public class PartialUpdate
    {
        public int IDPackUpdate { get; set; }
        public byte[] ByteArray { get; set; }
    }
}
