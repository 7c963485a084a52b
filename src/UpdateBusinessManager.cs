/*
 * Delivers update packages to clients by SOA id and tracks their lifecycle in td1_packupdate. Rows
 * in state 'D' are offered; SetDownloaded moves a row to 'S', SetApplied to 'A' and SetFault to
 * 'R', and GetPartUpdate marks a package 'E' when its file is missing. GetUpdates and GetSwUpdates
 * offer nothing while a downloaded package is still in a state other than 'A'. GetPartUpdate sends
 * package bytes in chunks from a FileStream opened once per session and package and kept in the
 * SessionManager property bag; SetApplied and SetFault later dispose that stream and delete its
 * file. CreateSwFile writes the software blob from TD1_SOFTONE to disk and stores a public URI for
 * it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.ServiceModel;
using System.IO;

using BelvaTro.Services.Beans;
using BelvaTro.Server;
using BelvaTro.Common.Logging;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Utilities;
using BelvaTro.Server.Business;

namespace BelvaTro.Services.ServiceManager
{
    public class UpdateBusinessManager
    {
        /// <summary>
        /// Ritorna tutti gli aggiornamenti (se ci sono) da scaricare, verifica anche lo stato degli aggiornamenti
        /// con lo scopo di fa sì che non attende più di un aggiornamento per utente, nel caso in cui già ce ne sia 
        /// uno del tipo: scaricato mal'applicato, non ne ritorna nessuno (eccetto gli aggiornamenti che hanno già stato
        /// stato 'A'pplicato)
        /// </summary>
        public PackUpdate[] GetUpdates(int SOAID, string dbName)
        {
            List<PackUpdate> ret = new List<PackUpdate>();

            // dbName selects the database that holds td1_packupdate. It is resolved again on every
            // call.
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
            // Only types 0 and 1 are returned, oldest ID first; type 2 is served by GetSwUpdates.
            string command = "Select ID, descrizione, Tipo, DimensioneTotale " +
                "from td1_packupdate where stato='D' and soa_id=@soaid " +
                " and Tipo in (0, 1) Order by ID";

            // When the client is blocked, the result is an empty array, never null.
            if (CanGetUpdates(SOAID, db))
            {
                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                    using (IDataReader reader = db.ExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            PackUpdate update = new PackUpdate();
                            update.ID = (int)reader["ID"];
                            update.Descrizione = (string)reader["Descrizione"];
                            // Tipo and DimensioneTotale are read through ToString and parsed, so
                            // any numeric column type works. ID must be an int column, and a NULL
                            // Descrizione fails the string cast.
                            update.Tipo = (UpdateType)(int.Parse(reader["Tipo"].ToString()));
                            update.Dimensione = int.Parse(reader["DimensioneTotale"].ToString());
                            ret.Add(update);

                        }
                    }
                }
            }

            return ret.ToArray();
        }

        public PackUpdate GetSwUpdates(int SOAID, string dbName)
        {
            // When nothing is available, the method returns this default PackUpdate instead of
            // null.
            PackUpdate update = new PackUpdate();

            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
            // TOP 1 with descending ID picks the newest type-2 package, so the loop below runs at
            // most once.
            string command = "Select top 1 ID, descrizione, Tipo, DimensioneTotale " +
                "from td1_packupdate where stato='D' and soa_id=@soaid " +
                " and Tipo=2 Order by ID desc";

            // This check counts only type-2 rows, so a pending type 0 or 1 package does not block
            // a software update. CanGetUpdates counts every type, so a pending type-2 package does
            // block the regular updates.
            if (CanGetSWUpdates(SOAID, db))
            {
                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                    using (IDataReader reader = db.ExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            PackUpdate temp = new PackUpdate();
                            temp.ID = (int)reader["ID"];
                            temp.Descrizione = (string)reader["Descrizione"];
                            temp.Tipo = (UpdateType)(int.Parse(reader["Tipo"].ToString()));
                            temp.Dimensione = int.Parse(reader["DimensioneTotale"].ToString());
                            update = temp;
                        }
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// Verifica che non ci siano aggiornamenti in downloading o da applicare (applicato mal e non risolto con la scrittura
        /// dello stato a 'R'eject
        /// </summary>
        private bool CanGetUpdates(int SOAID, Database db)
        {
            // Counts packages that were downloaded but are not in 'A'. For example, one row in 'S'
            // with a DownloadDate gives 1 and blocks; a 'D' row with no download date is not
            // counted.
            string command = "Select Count(*) from td1_packupdate where stato<>'A' and DownloadDate is not null and soa_id=@soaid";
            int ret;
            using (DbCommand cmd = db.GetSqlStringCommand(command))
            {
                db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                ret = (int)db.ExecuteScalar(cmd);
            }

            // Count(*) cannot be negative, so this is true only when the count is zero.
            return (ret <= 0);
        }

        private bool CanGetSWUpdates(int SOAID, Database db)
        {
            string command = "Select Count(*) from td1_packupdate where stato<>'A' and DownloadDate is not null " +
                " and tipo=2 and soa_id=@soaid";
            int ret;
            using (DbCommand cmd = db.GetSqlStringCommand(command))
            {
                db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                ret = (int)db.ExecuteScalar(cmd);
            }

            return (ret <= 0);
        }


        /// <summary>
        /// Returns buffer bytes of a package, starting at startPos. The SOA id comes from the
        /// session, not from the caller.
        /// </summary>
        public PartialUpdate GetPartUpdate(string sessionID, int IDPackUpdate, int startPos, int buffer, string dbName)
        {
            PartialUpdate ret = null;

            try
            {
                // Builds the key for this session and package in the property bag. Session "abc"
                // and package 12 give "updateabc12". SetApplied and SetFault rebuild the same key.
                string updateName = "update" + sessionID + IDPackUpdate;

                Dictionary<string, object> sessionProps = SessionManager.GetInstance().GetProperties(sessionID);
                int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);

                FileStream myStream;
                //aggiunto per la gestione sessioni e stream se esistono
                if (!sessionProps.ContainsKey(updateName))
                {
                    Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
                    // Matches only a 'D' row of the session's SOA id. With no row, fileName stays
                    // "" and Tipo stays 0; File.Exists("") is false, so the package is marked 'E'
                    // and the call faults.
                    string command = "SELECT isnull(PathPack,'') as PathPack, Tipo FROM TD1_PACKUPDATE WHERE ID = @idpack AND Stato ='D' " +
                        "AND SOA_ID = @soaid";
                    string fileName = "";
                    short Tipo = 0;

                    using (DbCommand cmd = db.GetSqlStringCommand(command))
                    {
                        db.AddInParameter(cmd, "idpack", DbType.Int32, IDPackUpdate);
                        db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                        using (IDataReader reader = db.ExecuteReader(cmd))
                        {
                            if (reader.Read())
                            {
                                fileName = (string)reader["PathPack"];
                                Tipo = short.Parse(reader["Tipo"].ToString());
                            }
                        }
                    }

                    // Types 0 and 1 are read from the file named by PathPack. Any other type is
                    // read from the Aggiornamento blob column.
                    if (Tipo == 0 || Tipo == 1)
                    {
                        // Before faulting, the package is set to 'E' so it is no longer offered.
                        // The outer catch replaces this fault with a generic one, so the file name
                        // appears only in the log.
                        if (!File.Exists(fileName))
                        {
                            string updateCommand = " Update TD1_PACKUPDATE Set Stato = 'E'" +
                                   " WHERE ID = @idpack" +
                                   " AND SOA_ID = @soaid";

                            using (DbCommand updateCmd = db.GetSqlStringCommand(updateCommand))
                            {
                                db.AddInParameter(updateCmd, "idpack", DbType.Int32, IDPackUpdate);
                                db.AddInParameter(updateCmd, "soaid", DbType.Int32, SOAID);
                                db.ExecuteNonQuery(updateCmd);
                            }

                            throw new FaultException("Errore durante il reperimento del pacchetto: Pacchetto " +
                                fileName + " non trovato");
                        }

                        // The stream stays open after this call. The session bag owns it until
                        // SetApplied or SetFault disposes it.
                        FileStream packStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                        packStream.Position = 0;
                        packStream.Flush();
                        packStream.Seek(startPos, SeekOrigin.Begin);

                        sessionProps.Add(updateName, packStream);
                    }
                    else
                    {
                        command = "SELECT Aggiornamento FROM TD1_PACKUPDATE WHERE ID = @idpack AND Stato ='D' " +
                                  "AND SOA_ID = @soaid";

                        //inserisce il file ZIP con pacchi in una cartella temporanea nominata TD1_Download
                        #region gestione del file ZIP con pacchi
                        string pathDirectory = Path.Combine(Path.GetTempPath(), "TD1_Download");
                        if (!Directory.Exists(pathDirectory))
                        {
                            Directory.CreateDirectory(pathDirectory);
                        }

                        string pathZipFile = Path.Combine(pathDirectory, updateName + ".zip");

                        // File.Delete does not throw when the file is absent. Here it removes a
                        // leftover copy with the same key.
                        File.Delete(pathZipFile);
                        byte[] blob;
                        using (DbCommand blobCmd = db.GetSqlStringCommand(command))
                        {
                            db.AddInParameter(blobCmd, "idpack", DbType.Int32, IDPackUpdate);
                            db.AddInParameter(blobCmd, "soaid", DbType.Int32, SOAID);
                            // The cast requires a non-null blob; a NULL column fails here and
                            // reaches the client as the generic fault.
                            blob = (byte[])db.ExecuteScalar(blobCmd);
                        }

                        // This read-write stream stays open and is stored in the bag, so later
                        // chunks are read back from the same file it wrote.
                        FileStream FileWrite = new FileStream(pathZipFile, FileMode.OpenOrCreate);
                        FileWrite.Write(blob, 0, blob.Length);
                        FileWrite.Position = 0;
                        FileWrite.Flush();
                        FileWrite.Seek(startPos, SeekOrigin.Begin);

                        sessionProps.Add(updateName, FileWrite);
                        #endregion

                    }
                }
                myStream = (FileStream)sessionProps[updateName];
                // Every call seeks to startPos, so the client controls the offset and may repeat
                // or reorder chunks.
                myStream.Seek(startPos, SeekOrigin.Begin);

                ret = new PartialUpdate();
                ret.IDPackUpdate = IDPackUpdate;
                // The array always has buffer bytes and the count returned by Read is ignored. For
                // a 1000-byte file, startPos 900 and buffer 256, 100 real bytes arrive followed by
                // 156 zeros, so the client must know the real length.
                ret.ByteArray = new byte[buffer];
                myStream.Read(ret.ByteArray, 0, buffer);

            }

            catch (Exception exc)
            {
                // Every failure, including the missing-package fault above, reaches the client as
                // the same generic message.
                Logger.Error("Errore durante il reperimento del pacchetto " + IDPackUpdate + "");
                Logger.Error(exc);
                throw new FaultException("Errore durante il reperimento del pacchetto " + IDPackUpdate + "");
            }

            return ret;
        }

        public void SetDownloaded(int SOAID, int update, string dbName)
        {
            try
            {
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
                // Sets 'S' and stamps DownloadDate with the database server's clock. From then on
                // the row blocks new offers until it reaches 'A'. If no row matches, the update
                // affects nothing and raises no error.
                string command = "Update td1_packupdate set Stato=@stato, DownloadDate=getdate() " +
                    " where SOA_ID=@soaid and ID=@update";
                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "stato", DbType.String, "S");
                    db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                    db.AddInParameter(cmd, "update", DbType.Int32, update);
                    db.ExecuteNonQuery(cmd);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante la scrittura della data download");
                Logger.Error(exc);
                throw new FaultException("Errore durante la scrittura della data download");
            }
        }

        public void SetApplied(int SOAID, int update, string dbName)
        {
            try
            {
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
                // Recupero il path del pack
                string packName = "";
                // One batch updates the row, captures its PathPack through OUTPUT into a table
                // variable, and selects it, so a single round trip returns the path. With no
                // matching row there is no result row and packName stays "".
                string command = "Declare @OutputTbl TABLE (PathPack nvarchar(max))\r\n\r\n" +
                               "UPDATE td1_packupdate SET Stato = @stato, UpdateDate = getdate()\r\n" +
                               "OUTPUT inserted.PathPack INTO @OutputTbl\r\n" +
                               "WHERE SOA_ID = @soaid and ID = @update\r\n\r\n" +
                               "SELECT isnull(PathPack, '') as PathPack FROM @OutputTbl ";

                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "stato", DbType.String, "A");
                    db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                    db.AddInParameter(cmd, "update", DbType.Int32, update);
                    using (IDataReader reader = db.ExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            packName = (string)reader["PathPack"];
                        }
                    }
                }

                // Chiusura dello stream della sessione e cancellazione del pack se è stato specificato un percorso
                try
                {
                    // The session comes from the incoming call, so cleanup finds the stream only
                    // when this runs in the session that downloaded the package.
                    string sessionID = SessionManager.GetIncomingSessionID();
                    Dictionary<string, object> sessionProps = SessionManager.GetInstance().GetProperties(sessionID);
                    string updateName = "update" + sessionID + update;
                    if (sessionProps.ContainsKey(updateName))
                    {
                        FileStream myStream = (FileStream)sessionProps[updateName];
                        // The stream is disposed before deletion because its open handle would
                        // otherwise hold the file. For types 0 and 1 that file is the package
                        // itself; for the others it is the temp zip.
                        myStream.Dispose();
                        File.Delete(myStream.Name);
                        sessionProps.Remove(updateName);
                    }

                    // An empty path fails File.Exists, so nothing happens. For types 0 and 1 the
                    // file may already be gone from the step above.
                    if (File.Exists(packName))
                        File.Delete(packName);
                }
                catch (Exception exc)
                {
                    Logger.Error("Errore durante la chiusura dello stream per la cancellazione del file " + packName);
                    Logger.Error(exc);
                }

                //elimina il record dalla tabella di condivisione
                try
                {
                    // Removes the shared-pack row by pack id only, with no SOA filter. A failure
                    // here is logged and the call still succeeds.
                    string commandDelete = "DELETE FROM TD1_SYNC_PACK WHERE ID_PACK = @update";
                    Database dbCommon = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");

                    using (DbCommand cmdDelete = dbCommon.GetSqlStringCommand(commandDelete))
                    {
                        dbCommon.AddInParameter(cmdDelete, "update", DbType.Int32, update);
                        dbCommon.ExecuteNonQuery(cmdDelete);
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(string.Format("Errore durante la cancellazione della tabella TD1_SYNC_PACK per id_pack {0}", update));
                    Logger.Error(exc);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante la scrittura della data applicazione");
                Logger.Error(exc);
                // Only failures in resolving the database or running the state update reach the
                // client as a fault.
                throw new FaultException("Errore durante la scrittura della data applicazione");
            }
        }

        public void SetFault(int SOAID, int update, string dbName, string errorDescription)
        {
            try
            {
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);
                // Recupero il path del pack
                string packName = "";
                // Same pattern as SetApplied, but it sets 'R' and stores the error text. The table
                // variable name differs, but the batch works the same way.
                string command = "Declare @OutputTblF TABLE (PathPack nvarchar(max))\r\n\r\n" +
                               "UPDATE td1_packupdate set Stato=@stato, UpdateDate=getdate()," +
                               "FaultDescription=@errordesc\r\n" +
                               "OUTPUT inserted.PathPack INTO @OutputTblF\r\n" +
                               "WHERE SOA_ID = @soaid and ID = @update\r\n\r\n" +
                               "SELECT isnull(PathPack, '') as PathPack FROM @OutputTblF ";

                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "stato", DbType.String, "R");
                    db.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                    db.AddInParameter(cmd, "update", DbType.Int32, update);
                    db.AddInParameter(cmd, "errordesc", DbType.String, errorDescription);
                    using (IDataReader reader = db.ExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            packName = (string)reader["PathPack"];
                        }
                    }
                }

                // Chiusura dello stream della sessione e cancellazione del pack se è stato specificato un percorso
                try
                {
                    // The cleanup matches SetApplied, except that the TD1_SYNC_PACK row is not
                    // deleted on a fault.
                    string sessionID = SessionManager.GetIncomingSessionID();
                    Dictionary<string, object> sessionProps = SessionManager.GetInstance().GetProperties(sessionID);
                    string updateName = "update" + sessionID + update;
                    if (sessionProps.ContainsKey(updateName))
                    {
                        FileStream myStream = (FileStream)sessionProps[updateName];
                        myStream.Dispose();
                        File.Delete(myStream.Name);
                        sessionProps.Remove(updateName);
                    }

                    if (File.Exists(packName))
                        File.Delete(packName);
                }
                catch (Exception exc)
                {
                    Logger.Error("Errore durante la chiusura dello stream per la scrittura della data errore " + packName + ": " + exc.Message);
                    Logger.Error(exc);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante la scrittura della data errore: " + exc.Message);
                Logger.Error(exc);
                throw new FaultException("Errore durante la scrittura della data errore");
            }
        }

        public CreateSwUpdateResult CreateSwFile(string dbName, string swUri, string swPath)
        {
            // Without ORDER BY, the row read is whichever one the server returns first.
            string command = "SELECT TOP 1 * FROM TD1_SOFTONE";

            try
            {
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>(dbName);

                string uri = "";
                using (IDataReader reader = db.ExecuteReader(CommandType.Text, command))
                {
                    if (reader.Read())
                    {

                        // The URI takes only the file name from SwUrl, while the disk path keeps
                        // SwUrl's full relative path under swPath. With SwUrl "pkg/app.zip" and
                        // swUri "base/", the file goes to swPath\pkg\app.zip and the URI becomes
                        // "base/app.zip".
                        string filepath = Path.GetFileName(reader["SwUrl"].ToString());
                        string fullpath = Path.Combine(swPath, reader["SwUrl"].ToString());

                        uri = Combine(swUri, filepath);

                        // WriteAllBytes overwrites any existing file but requires its folder to
                        // exist already.
                        File.WriteAllBytes(fullpath, (byte[])reader["SwBlob"]);
                    }
                    else
                    {
                        // A missing row is reported through the result object, not as a fault, and
                        // nothing is written.
                        return new CreateSwUpdateResult(false, "Nessun record trovato");
                    }
                }

                // With no WHERE clause, this sets SwUrl on every row of TD1_SOFTONE, replacing the
                // stored path with the public URI.
                command = "UPDATE TD1_SOFTONE SET SwUrl = @fileurl";
                using (DbCommand cmd = db.GetSqlStringCommand(command))
                {
                    db.AddInParameter(cmd, "fileurl", DbType.String, uri);
                    db.ExecuteNonQuery(cmd);
                }

            }
            catch (Exception exc)
            {
                Logger.Error("Errore durante la creazione del file di aggiornamento");
                Logger.Error(exc);
                throw new FaultException("Errore durante la creazione del file di aggiornamento: " + exc.Message);
            }

            return new CreateSwUpdateResult(true, "");
        }

        /// <summary>
        /// Joins two URI parts with exactly one slash at the joint: "a/" and "/b" give "a/b".
        /// Slashes elsewhere are left as they are.
        /// </summary>
        private string Combine(string uri1, string uri2)
        {

            uri1 = uri1.TrimEnd('/');
            uri2 = uri2.TrimStart('/');
            return string.Format("{0}/{1}", uri1, uri2);
        }
    }
}
