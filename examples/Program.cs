/*
 * Drives the managers as the service that serves the tills would, for one till named on the
 * command line by SOAID, company and download folder. It declares a new session for the till,
 * prints the till's client entry, sends the machine's details and prints the wipe and
 * re-registration flags. It then downloads each pending package chunk by chunk into the folder,
 * marks it downloaded and applied, and prints its SHA-256. The session is declared first because
 * the chunk download passes the session ID, not the SOAID.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using BelvaTro.Server;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;

namespace BelvaTro.Example
{
    /// <summary>
    /// Plays the caller of the managers (the service that serves the tills) for one till:
    /// Program SOAID azienda folder.
    /// </summary>
    public class Program
    {
        private const int Buffer = 32768;

        public static void Main(string[] args)
        {
            int SOAID = int.Parse(args[0]);
            string azienda = args[1];
            string folder = Directory.CreateDirectory(args[2]).FullName;

            string sessionID = Guid.NewGuid().ToString("N");
            SessionManager.GetInstance().SetIncomingSession(sessionID, SOAID);

            ConnectionServiceManager connection = new ConnectionServiceManager();
            connection.GetRemoteClientNumber(SOAID, out string clientCode, out string defaultSAPDB, out string application, out bool active);
            Console.WriteLine("Cassa {0}: codice {1}, database {2}, applicazione {3}, attiva {4}", SOAID, clientCode, defaultSAPDB, application, active);

            ClientData clientData = new ClientData();
            clientData.SistemaOperativo = Environment.OSVersion.ToString();
            clientData.Version = "1.0";
            clientData.VersionRetail = "1.0";
            clientData.HostName = Environment.MachineName;
            // Free space, in bytes, of the drive that holds the download folder.
            clientData.Disk_Space = new DriveInfo(folder).AvailableFreeSpace;
            clientData.NumCassa = 1;
            connection.SetClientData(SOAID, clientData);
            Console.WriteLine("Da azzerare: {0}, da registrare di nuovo: {1}", connection.CheckWipe(SOAID), connection.CheckNewRegistrationRequest(SOAID));

            UpdateBusinessManager updateManager = new UpdateBusinessManager();
            Console.WriteLine("Aggiornamento software: {0}", updateManager.GetSwUpdates(SOAID, azienda).ID);
            foreach (PackUpdate update in updateManager.GetUpdates(SOAID, azienda))
            {
                string fileName = Path.Combine(folder, "update" + update.ID);
                using (FileStream file = File.Create(fileName))
                {
                    // With a Dimensione of 70000, chunks are read at 0, 32768 and 65536, and the
                    // last write is cut to 70000 - 65536 = 4464 bytes, so the file ends at the
                    // package size. A size of 0 skips the loop and leaves an empty file, which is
                    // still marked below.
                    for (int startPos = 0; startPos < update.Dimensione; startPos += Buffer)
                    {
                        PartialUpdate part = updateManager.GetPartUpdate(sessionID, update.ID, startPos, Buffer, azienda);
                        file.Write(part.ByteArray, 0, Math.Min(Buffer, update.Dimensione - startPos));
                    }
                }
                updateManager.SetDownloaded(SOAID, update.ID, azienda);
                updateManager.SetApplied(SOAID, update.ID, azienda);
                Console.WriteLine("Pacchetto {0} ({1}): {2} byte in {3}, SHA-256 {4}, applicato", update.ID, update.Descrizione,
                    update.Dimensione, fileName, Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(fileName))));
            }
        }
    }
}
