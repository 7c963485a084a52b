/*
 * Registers clients against a license. The license is stored as an encrypted blob in the common
 * database; it is decrypted and parsed as XML, and the client count it allows for each application
 * is compared with the client nodes kept by ClientFileManager. RegisterUser validates its inputs,
 * enforces that limit, and rejects duplicate user names and unknown warehouses. AddUser then
 * appends a client node and inserts the matching TD1_SYNC_T row. The registration-code methods
 * decrypt a code sent by the client and store it against an existing SOA id. All lookups read a
 * client's children by position: id first, user second, password third.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.ServiceModel;
using System.Xml;
using System.IO;

using BelvaTro.Server.Services;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.Beans;
using BelvaTro.Server;
using BelvaTro.Common.Encryption;
using BelvaTro.Common.Logging;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Utilities;
using BelvaTro.Server.Business;

namespace BelvaTro.Services.ServiceManager
{
    /// <summary>
    /// Has no constructor state beyond one database field, so every public call reads the license
    /// and client data again.
    /// </summary>
    public class RegistrationBusinessManager
    {
        #region Members

        // Common Db
        private Database tadonecommonDB = null;
        #endregion

        private XmlDocument GetLicenseFile()
        {
            // Resolves the common database by its configured name and stores it in the instance
            // field; only this method reads or writes that field.
            tadonecommonDB = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            // ExecuteScalar yields the first column of the first row returned, and the cast
            // requires that column to hold binary data.
            byte[] licFile = (byte[])tadonecommonDB.ExecuteScalar(CommandType.Text, "Select TD1File from td1_soa_user");
            // The stored license is encrypted with the shared key from EncryptionUtils and must be
            // decrypted before it can be parsed.
            byte[] decrLicFile = EncryptionUtils.DecryptBytes(licFile, EncryptionUtils.Key);
            MemoryStream memStream = new MemoryStream();
            memStream.Position = 0;
            memStream.Write(decrLicFile, 0, decrLicFile.Length);
            // Writing leaves the stream positioned at its end, so it is rewound; otherwise Load
            // would find no content to read.
            memStream.Position = 0;
            XmlDocument doc = new XmlDocument();
            // Load throws if the decrypted bytes are not well-formed XML, and nothing here catches
            // it, so the error reaches the caller.
            doc.Load(memStream);

            return doc;
        }

        private XmlDocument GetSOAFile()
        {
            return new XmlDocument();
        }

        /// <summary>
        /// Imposta il codice di registrazione salvato sul SOA,
        /// questo per identificare l'utente
        /// </summary>
        public void SetRegistrationCode(int SOAID, string SOAPassword, string registrationID)
        {
            // Both the unknown-id case and the wrong-password case fault with the same message, so
            // the client cannot tell which check failed; only the log tells them apart.
            if (!ExistsUser(SOAID))
            {
                Logger.Log("Credenziali fornite non corrette, SOAID " + SOAID + " non valido");
                throw new FaultException("Credenziali fornite non corrette");
            }
            if (!CheckPassword(SOAID, SOAPassword))
            {
                Logger.Log("Credenziali fornite non corrette, Password non valida per SOAID " + SOAID);
                throw new FaultException("Credenziali fornite non corrette");
            }
            // The code arrives encrypted and is decrypted before it is stored, so
            // ClientFileManager holds the plain code.
            registrationID = EncryptionUtils.DecryptString(registrationID, EncryptionUtils.Key);
            ClientFileManager.GetInstance().SetRegistrationCode(SOAID, registrationID);
        }

        /// <summary>
        /// Imposta il codice di registrazione salvato sul SOA,
        /// questo per identificare l'utente
        /// </summary>
        public void SetNewRegistrationCode(int SOAID, string registrationID)
        {
            // Unlike SetRegistrationCode, this checks only that the SOA id exists and asks for no
            // password.
            if (!ExistsUser(SOAID))
            {
                Logger.Log("Credenziali fornite non corrette, SOAID " + SOAID + " non valido");
                throw new FaultException("Credenziali fornite non corrette");
            }
            registrationID = EncryptionUtils.DecryptString(registrationID, EncryptionUtils.Key);
            ClientFileManager.GetInstance().SetRegistrationCode(SOAID, registrationID);
            // The update runs after the code is already stored. A database failure is logged and
            // swallowed, so the new code stays stored while TD1_SYNC_T keeps its previous values.
            try
            {
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
                string command = " Update TD1_SYNC_T set RegistraClient = @RegistraClient, RegistrazioneClient=@RegistrazioneClient" +
               " where SOA_ID = @soaid";

                using (DbCommand Cmd = db.GetSqlStringCommand(command))
                {
                    // Clears the RegistraClient flag to "N" and stamps RegistrazioneClient with
                    // the server's local time, for this SOA id's row only.
                    db.AddInParameter(Cmd, "RegistraClient", DbType.String, "N");
                    db.AddInParameter(Cmd, "RegistrazioneClient", DbType.DateTime, DateTime.Now);
                    db.AddInParameter(Cmd, "soaid", DbType.Int32, SOAID);
                    db.ExecuteScalar(Cmd);
                }      
            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante la modifica del paramentro di riregistrazione " + SOAID + ": " + exc.Message);
                Logger.Error(exc);
            }

        }

        /// <summary>
        /// Registra un nuovo utente, i meccanismi sono:
        /// vengono letti i dati della licenza, viene controllato il numero di licenze attive, viene controllato che il
        /// nuovo utente non esista già e in caso contrario viene aggiunto e viene restituito l'id del nuovo utente
        /// </summary>
        public int RegisterUser(string user, string password, string defaultSAPDB, string whsCode, string application, string syncsoa)
        {
            // Each check trims first, so a value of only spaces counts as missing. A null argument
            // throws NullReferenceException instead of a fault. syncsoa is not checked and may be
            // empty.
            if (user.Trim().Equals(""))
                throw new FaultException("Nessun nome utente specificato");
            if (password.Trim().Equals(""))
                throw new FaultException("Nessuna password specificata");
            if (defaultSAPDB.Trim().Equals(""))
                throw new FaultException("Nessun DataBase specificato");
            if (whsCode.Trim().Equals(""))
                throw new FaultException("Nessun magazzino specificato");
            if (application.Trim().Equals(""))
                throw new FaultException("Nessun applicazione specificata");

            Logger.Log("Inizio registrazione utente " + user);

            XmlDocument doc = GetLicenseFile();

            Logger.Debug("Controllo il numero di licenze registrate");
            // The first path counts clients registered for this application; the second counts
            // clients with any non-empty application, across all applications.
            string availableClientsPath = "descendant::client[application='" + application + "']";
            string activeClientsPath = "descendant::client[application!='']";
            // Returns 0 when the license has no entry for the application, so the limit check
            // below then always rejects.
            int availableClients = GetAvailableClients(doc, application);
            int activeClients = ClientFileManager.GetInstance().GetNodesCount(availableClientsPath);
            int totalActiveClients = ClientFileManager.GetInstance().GetNodesCount(activeClientsPath);
            Logger.Debug("Controllo che siano ancora disponibili licenze");
            // Example: if the license allows 3 clients for the application and 3 are registered, 3
            // >= 3 faults; with 2 registered, the new client passes.
            if (activeClients >= availableClients)
            {
                Logger.Log("Numero licenze massimo raggiunto");
                throw new FaultException("Numero licenze massimo raggiunto");
            }

            // The id is one more than the count of all registered clients. With 4 clients across
            // every application, the new user gets id 5.
            int newID = totalActiveClients + 1;
            Logger.Debug("Controllo se l'utente esiste già");
            // The duplicate-name check follows the license check, so a full license is reported
            // even when the user already exists.
            if (ExistsUser(user))
            {
                Logger.Log("Utente " + user + " già esistente");
                throw new FaultException("Utente già esistente");
            }

            // Controllo esistenza magazzino
            Logger.Debug("Controllo l'esistenza del magazzino");
            Database sapdb = null;
            string command;
            try
            {
                // The caller names the SAP database. An unknown name fails here and reaches the
                // client as a fault that carries the original message.
                sapdb = EnterpriseLibraryContainer.Current.GetInstance<Database>(defaultSAPDB);
            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante l'accesso al Database " + defaultSAPDB + ": " + exc.Message);
                Logger.Error(exc);
                throw new FaultException("Errore durante l'accesso al Database " + defaultSAPDB + ": " + exc.Message);
            }


            // The warehouse must exist in OWHS of that database. If no row is found the call
            // faults before anything is written.
            command = "Select WhsCode from OWHS where whscode = @whscode";
            using (DbCommand Cmd = sapdb.GetSqlStringCommand(command))
            {
                sapdb.AddInParameter(Cmd, "whscode", DbType.String, whsCode);
                using (IDataReader reader = sapdb.ExecuteReader(Cmd))
                {
                    if (!reader.Read())
                    {
                        Logger.Error("Magazzino " + whsCode + " non trovato in archivio");
                        throw new FaultException("Magazzino " + whsCode + " non trovato in archivio");
                    }
                }
            }

            // Reached only after every check has passed. AddUser writes the client node first and
            // the SQL row second.
            AddUser(newID, user, password, defaultSAPDB, whsCode, application, syncsoa);

            return newID;
        }

        /// <summary>
        /// Verifica la presenza dell'utente (verifica sul nome)
        /// </summary>
        private bool ExistsUser(string SOAUser)
        {
            bool ret = false;

            // Compares the second child of each client node with the name, exact and
            // case-sensitive. The loop stops at the first match.
            XmlDocument doc = ClientFileManager.GetInstance().GetXML();

            XmlNodeList users = doc.GetElementsByTagName("client");
            foreach (XmlNode user in users)
            {
                if (user.ChildNodes[1].InnerText == SOAUser)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Verifica la presenza dell'utente (verifica sull'id)
        /// </summary>
        private bool ExistsUser(int SOAID)
        {
            bool ret = false;

            XmlDocument doc = ClientFileManager.GetInstance().GetXML();

            XmlNodeList users = doc.GetElementsByTagName("client");
            foreach (XmlNode user in users)
            {
                // Compares text. The id is turned into its decimal string, so a stored "07" would
                // not match 7.
                if (user.ChildNodes[0].InnerText == SOAID.ToString())
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Verifica la correttezza della password
        /// </summary>
        private bool CheckPassword(int SOAID, string password)
        {
            bool ret = false;

            XmlDocument doc = ClientFileManager.GetInstance().GetXML();

            XmlElement documentElement = doc.DocumentElement;
            XmlNodeList users = documentElement.GetElementsByTagName("client");
            foreach (XmlNode user in users)
            {
                // Only the first node carrying the id is considered. The password is its third
                // child, compared as exact text.
                if (user.ChildNodes[0].InnerText == SOAID.ToString())
                {
                    if (user.ChildNodes[2].InnerText == password)
                    {
                        ret = true;
                    }
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Aggiunge un utente al file
        /// </summary>
        private void AddUser(int id, string user, string password, string defaultSAPDB, string whsCode, string application, string syncsoa)
        {
            ClientFileManager clientManager = ClientFileManager.GetInstance();

            // The node stores id, user, password, database and application. It starts with an
            // empty client code and active "n". The warehouse is not kept in the node; it goes
            // only to the SQL row.
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add("id", id.ToString());
            values.Add("user", user);
            values.Add("password", password);
            values.Add("defdb", defaultSAPDB);
            values.Add("application", application);
            values.Add("clientcode", "");
            values.Add("active", "n");

            // The node is appended before the insert runs, and nothing here removes it if the
            // insert throws.
            clientManager.AddNode("client", values);

            // The table name is fully qualified, so the row lands in BELVATRO_COMMON even though
            // the command runs on the SAP database connection.
            string command = "INSERT INTO [BELVATRO_COMMON].[dbo].[TD1_SYNC_T]" +
                "([SOA_ID]" +
                ",[Azienda]" +
                ",[Magazzino]" +
                ",[MagazzinoVis]" +
                ",[SyncSoa]" +
                ",[Porta_SyncSoa]" +
                ",[SyncSoa2]" +
                ",[Porta_SyncSoa2]" +
                ",[SyncSoa3]" +
                ",[Porta_SyncSoa3]" +
                ",[TimeOut]" +
                ",[DimParti]" +
                ",[MaxChoose]" +
                ",[PriceDec]" +
                ",[HostName]" +
                ",[DB_Dimension]" +
                ",[Disk_Space]" +
                ",[Version]" +
                ",[Stato]" +
                ",[ToDrop]" +
                ",[Disabled]" +
                ",[SistemaOperativo])" +
            " VALUES" +
                "(@soaid, " +
                "@azienda, " +
                "@whscode, " +
                "@magazzinovis, " +
                "@syncsoa1, " +
                "@porta1, " +
                "@syncsoa2, " +
                "@porta2, " +
                "@syncsoa3, " +
                "@porta3, " +
                "@timeout, " +
                "@dimparti, " +
                "@maxchoose, " +
                "@pricedec, " +
                "@hostname, " +
                "@dbdimension, " +
                "@diskspace, " +
                "@version, " +
                "@stato, " +
                "@todrop, " +
                "@disabled, " +
                "@so" +
                ")";
            // The connection chosen by the caller's database name runs the insert. The three-part
            // name above requires the common database to be reachable from that server.
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(defaultSAPDB);
            using (DbCommand cmd = db.GetSqlStringCommand(command))
            {
                db.AddInParameter(cmd, "soaid", DbType.Int32, id);
                // Azienda receives the database name, and the warehouse code fills both Magazzino
                // and MagazzinoVis. Only the first sync endpoint comes from the caller; the other
                // two are empty and all three ports are 0.
                db.AddInParameter(cmd, "azienda", DbType.String, defaultSAPDB);
                db.AddInParameter(cmd, "whscode", DbType.String, whsCode);
                db.AddInParameter(cmd, "magazzinovis", DbType.String, whsCode);
                db.AddInParameter(cmd, "syncsoa1", DbType.String, syncsoa);
                db.AddInParameter(cmd, "porta1", DbType.Int32, 0);
                db.AddInParameter(cmd, "syncsoa2", DbType.String, "");
                db.AddInParameter(cmd, "porta2", DbType.Int32, 0);
                db.AddInParameter(cmd, "syncsoa3", DbType.String, "");
                db.AddInParameter(cmd, "porta3", DbType.Int32, 0);
                // The remaining columns receive fixed starting values for a newly registered
                // client.
                db.AddInParameter(cmd, "timeout", DbType.Int32, 10000);
                db.AddInParameter(cmd, "dimparti", DbType.Int32, 150);
                db.AddInParameter(cmd, "maxchoose", DbType.Int64, 0);
                db.AddInParameter(cmd, "pricedec", DbType.Int32, 2);
                db.AddInParameter(cmd, "hostname", DbType.String, "");
                db.AddInParameter(cmd, "dbdimension", DbType.Int64, 0);
                db.AddInParameter(cmd, "diskspace", DbType.Int64, 0);
                db.AddInParameter(cmd, "version", DbType.String, "1");
                db.AddInParameter(cmd, "stato", DbType.String, "0");
                db.AddInParameter(cmd, "todrop", DbType.String, "N");
                db.AddInParameter(cmd, "Disabled", DbType.String, "N");
                db.AddInParameter(cmd, "so", DbType.String, "");
                db.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Ricava il numero di licenze disponibili
        /// </summary>
        private int GetAvailableClients(XmlDocument doc, string application)
        {
            int ret = 0;

            XmlElement documentElement = doc.DocumentElement;
            // Scans every application element in the license. The first child is the name and the
            // second is the licensed count.
            XmlNodeList apps = documentElement.GetElementsByTagName("application");
            foreach (XmlNode app in apps)
            {
                // Later matches overwrite earlier ones. With two "X" entries allowing 5 and then
                // 3, the result is 3.
                if (app.ChildNodes[0].InnerText == application)
                {
                    // int.Parse throws FormatException if the count is not an integer, and that
                    // exception propagates to the caller.
                    ret = int.Parse(app.ChildNodes[1].InnerText);
                }
            }

            return ret;
        }

        /// <summary>
        /// Ritorna i dati di registrazione del SOA (nome azienda e codice cliente) così da poterli confrontare in locale
        /// </summary>
        public RegistrationData GetRegistrationData()
        {
            // Reads the license fresh on each call, just as RegisterUser does.
            XmlDocument doc = GetLicenseFile();

            XmlElement documentElement = doc.DocumentElement;
            XmlNodeList users = documentElement.GetElementsByTagName("customer");

            // Only the first customer element is used. If there is none, users[0] yields null and
            // the next line throws.
            XmlNode customer = users[0];
            string company = customer.ChildNodes[0].InnerText;
            string userCode = customer.ChildNodes[1].InnerText;
            string licNum = customer.ChildNodes[2].InnerText;
            // The customer's children are read by position: company, user code, license number and
            // expiry date. The expiry date is passed on as raw text.
            string expDate = customer.ChildNodes[3].InnerText;

            RegistrationData data = new RegistrationData(company, userCode, licNum, expDate);
            return data;
        }
    }
}
