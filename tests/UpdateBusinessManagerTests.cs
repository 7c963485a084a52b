/*
 * Exercises UpdateBusinessManager against the database by seeding td1_packupdate rows with
 * AddPack, calling the manager for till 7 and its session, and reading rows back through Pack. The
 * tests find that GetPartUpdate keeps an open FileStream in the session's properties under
 * "update" + sessionID + package ID. OpenStream fetches that stream so the tests can check that
 * SetApplied and SetFault close it and delete the file. Each test instance gets its own session ID
 * and temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using BelvaTro.Server;
using BelvaTro.Server.Business;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;
using Xunit;

namespace BelvaTro.Tests
{
    public class UpdateBusinessManagerTests : DbTest
    {
        private readonly UpdateBusinessManager manager = new UpdateBusinessManager();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and xUnit builds a new instance for
        /// each test, so no two tests share a session.
        /// </summary>
        private readonly string sessionID = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Package files and the software file from CreateSwFile are written here.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("belvatro-tests").FullName;

        public UpdateBusinessManagerTests()
        {
            // The session is registered for till 7 before any test body runs, because
            // GetPartUpdate and OpenStream read this session's properties.
            SessionManager.GetInstance().SetIncomingSession(sessionID, 7);
        }

        /// <summary>
        /// In these tests, tipo 0 and 1 are data packages and 2 is software, while Stato "D" marks
        /// a listed package. Every row gets size 10 and the description "pacchetto " + ID.
        /// </summary>
        private void AddPack(int ID, int SOAID, short tipo, string stato, string pathPack = null, byte[] aggiornamento = null)
        {
            Sql(Company, "insert into td1_packupdate (ID, SOA_ID, Descrizione, Tipo, DimensioneTotale, Stato, PathPack, Aggiornamento) " +
                "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", ID, SOAID, "pacchetto " + ID, tipo, 10, stato, pathPack, aggiornamento);
        }

        private object Pack(int ID, string columns)
        {
            // concat_ws joins the listed columns with '|', so one string checks several columns,
            // e.g. "S|t" for Stato plus a true boolean.
            return Sql(Company, "select concat_ws('|', " + columns + ") from td1_packupdate where ID = @p0", ID);
        }

        /// <summary>
        /// A data package of the till 7 whose file holds the ten bytes 0 to 9.
        /// </summary>
        private string AddPackFile(int ID)
        {
            string path = Path.Combine(folder, "pack" + ID);
            File.WriteAllBytes(path, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            AddPack(ID, 7, 0, "D", path);
            return path;
        }

        /// <summary>
        /// The session's stream of the package, opened by its first chunk.
        /// </summary>
        private FileStream OpenStream(int ID)
        {
            // Reading the first four bytes is what makes the manager open the file and store its
            // stream in the session.
            manager.GetPartUpdate(sessionID, ID, 0, 4, Company);
            return (FileStream)SessionManager.GetInstance().GetProperties(sessionID)["update" + sessionID + ID];
        }

        private void AssertStreamClosedAndFileDeleted(int ID, FileStream stream, string path)
        {
            // A disposed FileStream reports CanRead as false.
            Assert.False(stream.CanRead);
            Assert.False(SessionManager.GetInstance().GetProperties(sessionID).ContainsKey("update" + sessionID + ID));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void GetUpdatesListsTheTillsDataPackagesInIDOrder()
        {
            AddPack(3, 7, 1, "D");
            AddPack(1, 7, 0, "D");
            AddPack(2, 7, 2, "D");
            AddPack(4, 7, 0, "A");
            AddPack(5, 8, 0, "D");
            // Only till 7's "D" rows of tipo 0 or 1 qualify, giving IDs 1 and 3. ID 2 is software,
            // ID 4 is applied and ID 5 belongs to till 8.
            PackUpdate[] updates = manager.GetUpdates(7, Company);
            Assert.Equal(new[] { 1, 3 }, updates.Select(u => u.ID));
            Assert.Equal(("pacchetto 3", UpdateType.DatiSecondari, 10), (updates[1].Descrizione, updates[1].Tipo, updates[1].Dimensione));
        }

        [Fact]
        public void GetUpdatesHoldsBackWhileAPackageIsDownloadedAndNotApplied()
        {
            AddPack(1, 7, 0, "D");
            AddPack(2, 7, 0, "D");
            // With package 1 in state "S", the list stays empty until that package is applied.
            manager.SetDownloaded(7, 1, Company);
            Assert.Empty(manager.GetUpdates(7, Company));
            manager.SetApplied(7, 1, Company);
            Assert.Equal(2, Assert.Single(manager.GetUpdates(7, Company)).ID);
        }

        [Fact]
        public void GetSwUpdatesGivesTheNewestSoftwarePackage()
        {
            AddPack(1, 7, 2, "D");
            AddPack(2, 7, 2, "D");
            AddPack(3, 7, 2, "A");
            AddPack(4, 7, 0, "D");
            // ID 3 is skipped as applied and ID 4 as data, so the highest "D" software ID, 2,
            // wins. Till 8 gets a package with ID 0, not null.
            PackUpdate update = manager.GetSwUpdates(7, Company);
            Assert.Equal((2, UpdateType.Software), (update.ID, update.Tipo));
            Assert.Equal(0, manager.GetSwUpdates(8, Company).ID);
        }

        [Fact]
        public void GetPartUpdateReadsEachChunkFromStartPos()
        {
            AddPackFile(1);
            Assert.Equal(new byte[] { 2, 3, 4, 5 }, manager.GetPartUpdate(sessionID, 1, 2, 4, Company).ByteArray);
            Assert.Equal(new byte[] { 6, 7, 8, 9 }, manager.GetPartUpdate(sessionID, 1, 6, 4, Company).ByteArray);
            // Repeating start 6 returns the same bytes, so each chunk is read from its start
            // position and not from where the last read ended.
            Assert.Equal(new byte[] { 6, 7, 8, 9 }, manager.GetPartUpdate(sessionID, 1, 6, 4, Company).ByteArray);
        }

        [Fact]
        public void GetPartUpdateReadsTheSoftwarePackageFromItsBlob()
        {
            AddPack(1, 7, 2, "D", null, new byte[] { 80, 75, 3, 4, 20 });
            // With no PathPack, the bytes come from the blob: start 2, length 3 gives 3, 4, 20.
            Assert.Equal(new byte[] { 3, 4, 20 }, manager.GetPartUpdate(sessionID, 1, 2, 3, Company).ByteArray);
        }

        [Fact]
        public void GetPartUpdateMarksAMissingPackageE()
        {
            // The path points at a file that is never created.
            AddPack(1, 7, 0, "D", Path.Combine(folder, "missing"));
            Assert.Throws<FaultException>(() => manager.GetPartUpdate(sessionID, 1, 0, 4, Company));
            Assert.Equal("E", Pack(1, "Stato"));
        }

        [Fact]
        public void SetDownloadedMarksThePackageS()
        {
            AddPack(1, 7, 0, "D");
            manager.SetDownloaded(7, 1, Company);
            Assert.Equal("S|t", Pack(1, "Stato, DownloadDate is not null"));
        }

        [Fact]
        public void SetAppliedClosesTheStreamAndDeletesTheFileAndItsSyncRows()
        {
            string path = AddPackFile(1);
            FileStream stream = OpenStream(1);
            // The second sync row checks that only ID_PACK 1 is removed from the common database.
            Sql("belvatro_common", "insert into TD1_SYNC_PACK (ID_PACK) values (@p0), (@p1)", 1, 2);
            manager.SetApplied(7, 1, Company);
            Assert.Equal("A|t", Pack(1, "Stato, UpdateDate is not null"));
            AssertStreamClosedAndFileDeleted(1, stream, path);
            Assert.Equal("2", Sql("belvatro_common", "select string_agg(ID_PACK::text, ',') from TD1_SYNC_PACK"));
        }

        [Fact]
        public void SetFaultClosesTheStreamAndDeletesTheFile()
        {
            string path = AddPackFile(1);
            FileStream stream = OpenStream(1);
            manager.SetFault(7, 1, Company, "archivio corrotto");
            Assert.Equal("R|t|archivio corrotto", Pack(1, "Stato, UpdateDate is not null, FaultDescription"));
            AssertStreamClosedAndFileDeleted(1, stream, path);
        }

        [Fact]
        public void CreateSwFileWritesTheBlobAndRewritesSwUrl()
        {
            CreateSwUpdateResult result = manager.CreateSwFile(Company, "http://aggiornamenti/sw/", folder);
            // An empty TD1_SOFTONE gives Esito false with this message.
            Assert.Equal((false, "Nessun record trovato"), (result.Esito, result.Messaggio));

            Sql(Company, "insert into TD1_SOFTONE (SwUrl, SwBlob) values (@p0, @p1)", "setup.zip", new byte[] { 1, 2, 3 });
            Assert.True(manager.CreateSwFile(Company, "http://aggiornamenti/sw/", folder).Esito);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "setup.zip")));
            // SwUrl becomes the base URL followed by the stored file name.
            Assert.Equal("http://aggiornamenti/sw/setup.zip", Sql(Company, "select SwUrl from TD1_SOFTONE"));
        }
    }
}
