/*
 * Checks ConnectionServiceManager against the client file and the TD1_SYNC_T rows that each test
 * adds on top of the schemas DbTest rebuilds, where only till 7 is in the client file.
 */
using System.ServiceModel;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.ServiceManager;
using Xunit;

namespace BelvaTro.Tests
{
    public class ConnectionServiceManagerTests : DbTest
    {
        private readonly ConnectionServiceManager manager = new ConnectionServiceManager();

        /// <summary>
        /// registraClient may be null, which DbTest.Sql sends as DBNull, so the column stays NULL.
        /// </summary>
        private void AddTill(int SOAID, string toDrop, string registraClient)
        {
            Sql("belvatro_common", "insert into TD1_SYNC_T (SOA_ID, Azienda, ToDrop, RegistraClient) values (@p0, @p1, @p2, @p3)",
                SOAID, Company, toDrop, registraClient);
        }

        [Fact]
        public void GetRemoteClientNumberReadsTheTillsEntry()
        {
            Assert.True(manager.GetRemoteClientNumber(7, out string code, out string defaultDB, out string application, out bool active));
            Assert.Equal(("C0007", Company, "RETAIL", true), (code, defaultDB, application, active));

            // Till 8 has no entry in the client file, so the call returns false and still sets
            // every out value: empty strings and false.
            Assert.False(manager.GetRemoteClientNumber(8, out code, out defaultDB, out application, out active));
            Assert.Equal(("", "", "", false), (code, defaultDB, application, active));
        }

        [Fact]
        public void SetClientDataStoresTheMachineDetails()
        {
            AddTill(7, "N", null);
            ClientData data = new ClientData { SistemaOperativo = "Linux", Version = "2.1", HostName = "cassa7", VersionRetail = "5.0",
                DB_Dimension = 5000000000, Disk_Space = 6000000000, NumCassa = 3 };
            manager.SetClientData(7, data);
            // PostgreSQL's concat_ws skips NULL arguments, so a field left unstored would shorten
            // this string rather than leave an empty slot between the bars.
            Assert.Equal("Linux|2.1|cassa7|5.0|5000000000|6000000000|3", Sql("belvatro_common",
                "select concat_ws('|', SistemaOperativo, Version, HostName, VersionRetail, DB_Dimension, Disk_Space, NumCassa) from TD1_SYNC_T where SOA_ID = @p0", 7));

            // A 101-character HostName must come back as a FaultException with this message.
            data.HostName = new string('x', 101);
            FaultException fault = Assert.Throws<FaultException>(() => manager.SetClientData(7, data));
            Assert.Equal("Errore durante la convalida dei dati del client", fault.Message);
        }

        [Fact]
        public void GetDBConfigurationRefusesWithoutTheLicence()
        {
            AddTill(7, "N", null);
            // The till's sync row exists, so the call gets as far as the key, which DbTest never
            // sets.
            AssertNeedsTheKey(() => manager.GetDBConfiguration(7, Company));
        }

        [Fact]
        public void CheckWipeIsTrueOnlyForY()
        {
            AddTill(7, "Y", null);
            AddTill(8, "N", null);
            Assert.True(manager.CheckWipe(7));
            Assert.False(manager.CheckWipe(8));
        }

        [Fact]
        public void CheckNewRegistrationRequestIsTrueOnlyForY()
        {
            AddTill(7, "N", "Y");
            // A NULL RegistraClient counts as no request.
            AddTill(8, "N", null);
            Assert.True(manager.CheckNewRegistrationRequest(7));
            Assert.False(manager.CheckNewRegistrationRequest(8));
        }
    }
}
