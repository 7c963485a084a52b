/*
 * Serves a till, identified by its SOAID, with its registration details and configuration, and
 * records the machine data the till reports about itself. The client code and default database
 * come from ClientFileManager, while status flags, reported machine data and the till's settings
 * are in TD1_SYNC_T in the BELVATRO_COMMON database. GetDBConfiguration builds one DBConfiguration
 * in a fixed order. It reads the till row first, because its Magazzino selects the warehouse row
 * read next from the company database named by azienda, and then reads the exchange-rate flag and
 * the gift-card payment codes. Failures in SetClientData and GetDBConfiguration are logged and
 * returned as WCF FaultExceptions, while the lookup and Check methods let exceptions pass
 * unchanged.
 */
using BelvaTro.BusinessObjects;
using BelvaTro.Server;
using System;
using BelvaTro.Common;
using BelvaTro.Common.Logging;
using System.ServiceModel;
using System.Data;
using System.Data.Common;
using BelvaTro.Server.Services;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;
using BelvaTro.Server.Services.Beans;

namespace BelvaTro.Services.ServiceManager
{
    /// <summary>
    /// Server-side access to a till's registration and configuration, keyed by its SOAID. The
    /// machine row lives in the BELVATRO_COMMON database and the store settings in the database
    /// named by the company.
    /// </summary>
    public class ConnectionServiceManager
	{

        /// <summary>
        /// Copies a till's client code, default database, application and active flag from
        /// ClientFileManager into the out parameters and returns true. When GetClientInformation
        /// yields null for the SOAID it returns false, leaving the three strings empty and active
        /// false.
        /// </summary>
        public bool GetRemoteClientNumber(int SOAID, out string remoteClientNumber, out string defaultSAPDB, out string application, out bool active)
        {
            bool ret = false;
            // C# requires every out parameter to be assigned on each path, so these defaults are
            // what a caller sees when the lookup finds nothing.
            remoteClientNumber = "";
            defaultSAPDB = "";
            application = "";
            active = false;
            ClientFileManager clientFileManager = ClientFileManager.GetInstance();
            XmlClientData clientData = clientFileManager.GetClientInformation(SOAID);
            // A null result means ClientFileManager holds no entry for this SOAID; that is
            // reported through the return value, not an exception.
            if (clientData != null)
            {
                remoteClientNumber = clientData.ClientCode;
                defaultSAPDB = clientData.DefDB;
                application = clientData.Application;
                active = clientData.Active;
                ret = true;
            }
            return ret;
        }




    
        /// <summary>
        /// Writes the machine data a till reports (operating system, versions, host name, database
        /// size, free disk space, till number and retail version) onto its TD1_SYNC_T row. An SOAID
        /// with no row updates nothing and raises no error, because the statement's result is never
        /// inspected.
        /// </summary>
        public void SetClientData(int SOAID, ClientData clientData)
        {
            try
            {
                // The database is resolved inside the try, so a missing or misnamed
                // BELVATRO_COMMON configuration is also reported through the FaultException below.
                Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");            
                string sql = "Update TD1_SYNC_T set SistemaOperativo = @sistemaoperativo, Version = @version,\r\n " +
                             "                       HostName = @hostname, DB_Dimension = @dbdimension, Disk_Space = @diskspace, \r\n" +
                             "                       Numcassa = @numcassa, VersionRetail = @VersionRetail\r\n " +
                             "                  where SOA_ID = @soaid";
                using (DbCommand dbCommand = db.GetSqlStringCommand(sql))
                {
                    db.AddInParameter(dbCommand, "sistemaoperativo", DbType.String, clientData.SistemaOperativo);
                    db.AddInParameter(dbCommand, "version", DbType.String, clientData.Version);
                    db.AddInParameter(dbCommand, "hostname", DbType.String, clientData.HostName);
                    // DB_Dimension and Disk_Space are sent as 64-bit integers and NumCassa as a
                    // 16-bit one, so those columns must accept these ranges.
                    db.AddInParameter(dbCommand, "dbdimension", DbType.Int64, clientData.DB_Dimension);
                    db.AddInParameter(dbCommand, "diskspace", DbType.Int64, clientData.Disk_Space);
                    db.AddInParameter(dbCommand, "numcassa", DbType.Int16, clientData.NumCassa);
                    db.AddInParameter(dbCommand, "VersionRetail", DbType.String, clientData.VersionRetail);
                    // The SOAID is the only key in the WHERE clause, so exactly the rows carrying
                    // this SOA_ID are changed.
                    db.AddInParameter(dbCommand, "soaid", DbType.Int32, SOAID);
                    // ExecuteScalar runs the UPDATE. Its return value, the first column of the
                    // first row of any result set, is discarded because an UPDATE returns no rows.
                    db.ExecuteScalar(dbCommand);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from resolving the database to running the update, is logged in
                // full. It reaches the WCF client only as a FaultException with a fixed message
                // that omits the underlying detail.
                Logger.Error(ex);
                throw new FaultException("Errore durante la convalida dei dati del client");
            }
        }




        /// <summary>
        /// Builds a till's full configuration from three sources: the server registration, the till
        /// row in the common database, and the company database named by azienda. That one azienda
        /// value serves both as the configured database name and as the DBSAP value matched in
        /// SYS_WHSINTERCOMP.
        /// </summary>
        public DBConfiguration GetDBConfiguration(int SOAID, string azienda)
        {
            // Registration data and the add-on type are obtained before the try block, so failures
            // here propagate unchanged instead of as a FaultException.
            RegistrationBusinessManager registrationManager = new RegistrationBusinessManager();
            RegistrationData registrationData = registrationManager.GetRegistrationData();

            // The add-on type for this company decides the ServerCode assigned further down.
            AddOnType addOnType = Utils.GetAddOnType(azienda);
            DBConfiguration ret = null;
            try
            {
                // Two databases are resolved. The common one holds TD1_SYNC_T and
                // SYS_WHSINTERCOMP, and the company one holds the warehouse, OADM and gift-card
                // settings.
                Database dbClient = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
                Database dbAzienda = EnterpriseLibraryContainer.Current.GetInstance<Database>(azienda);
                // The LEFT JOIN keeps the till row even when no TD1_SYNC_AZIENDA row matches its
                // Azienda. The ISNULL expressions give defaults in SQL, such as 'N' for
                // ControlloFido, 1 for SuitAddOnType and 'Y' for ModificaCard.
                string sql = "Select t.*, ISNULL(CtgImg1, 0) as CtgImg1, ISNULL(CtgImg2, 0) as CtgImg2, \r\n" +
                "                        Isnull(ControlloFido, 'N') as ControlloFido, \r\n" +
                "                        Isnull(SuitAddOnType, 1) as SuitAddOnType,\r\n" +
                "                        Isnull(ModificaCard, 'Y') as ModificaCard, isnull(MatricolaStampante, '') as MatricolaStampante,\r\n" +
                "                        DataRT, isnull(t.MCE_Enabled, 'N') as MCE_Enabled, isnull(t.TipoChiusuraEstesa, 1) as TipoChiusuraEstesa,\r\n" +
                "                        isnull(t.CassaMaster, 'N') as CassaMaster,  isnull(t.IdCassaMaster, '') as IdCassaMaster \r\n" +
                "                    from TD1_SYNC_T t \r\n" +
                "                    LEFT JOIN TD1_SYNC_AZIENDA a on t.Azienda = a.Azienda \r\n" +
                "                    where SOA_ID = @soaid";
                using (DbCommand soaCommand = dbClient.GetSqlStringCommand(sql))
                {
                dbClient.AddInParameter(soaCommand, "soaid", DbType.Int32, SOAID);
                using (IDataReader dr = dbClient.ExecuteReader(soaCommand))
                {
                    // When no row matches the SOAID, the first column access below throws, and the
                    // outer catch reports that as a FaultException.
                    dr.Read();
                    ret = new DBConfiguration();
                    // These columns are read with direct casts and no DBNull checks or per-field
                    // try blocks, so a NULL or missing value in any of them fails the whole call.
                    ret.Azienda = (string)dr["Azienda"];
                    // The client code and descriptions come from the server's registration data,
                    // not from the till row, so every till of this server gets the same values.
                    ret.CodCliente = registrationData.Codice;
                    ret.DescrizioneCliente = registrationData.Descrizione;
                    ret.DescrizioneBreveCliente = registrationData.DescrizioneBreve;
                    // ServerCode depends only on the add-on type: SuitCRM gets 100000000 and every
                    // other type gets 200000000.
                    if (addOnType == AddOnType.SuitCRM)
                    {
                        ret.ServerCode = "100000000";
                    }
                    else
                    {
                        ret.ServerCode = "200000000";
                    }
                    // Unboxing requires the exact stored type. DimParti is unboxed as int and then
                    // widened to long, whereas MaxChoose and TimeOut are unboxed directly as long,
                    // so those two columns must hold 64-bit values or an InvalidCastException is
                    // thrown.
                    ret.DimParti = (long)(int)dr["DimParti"];
                    ret.Magazzino = (string)dr["Magazzino"];
                    ret.MagazzinoVis = (string)dr["MagazzinoVis"];
                    ret.MaxChoose = (long)dr["MaxChoose"];
                    ret.Porta_SyncSoa = (int)dr["Porta_SyncSoa"];
                    ret.Porta_SyncSoa2 = (int)dr["Porta_SyncSoa2"];
                    ret.Porta_SyncSoa3 = (int)dr["Porta_SyncSoa3"];
                    ret.PriceDec = (int)dr["PriceDec"];
                    ret.Stato = (string)dr["Stato"];
                    ret.SyncSoa = (string)dr["SyncSoa"];
                    ret.SyncSoa2 = (string)dr["SyncSoa2"];
                    ret.SyncSoa3 = (string)dr["SyncSoa3"];
                    ret.TimeOut = (long)dr["TimeOut"];
                    ret.Disabled = (string)dr["Disabled"];
                    ret.ToDrop = (string)dr["ToDrop"];
                    ret.CtgImg1 = (int)dr["CtgImg1"];
                    ret.CtgImg2 = (int)dr["CtgImg2"];
                    // ControlloFido falls back to N on NULL but has no try block, so the column
                    // must exist in the result set.
                    ret.ControlloFido = dr["ControlloFido"] != DBNull.Value ? (string)dr["ControlloFido"] : "N";

                    // From here on, each optional column gets its own try block. If the column is
                    // absent from the result set or has an unexpected type, the indexer or cast
                    // throws, the fallback is assigned, the name is logged, and loading continues
                    // with the next field.
                    try
                    {
                        // AccettaDati is true only for the exact value Y; NULL or any other value
                        // gives false.
                        ret.AccettaDati = dr["AccettaDati"] != DBNull.Value && dr["AccettaDati"].Equals("Y");
                    }
                    catch (Exception)
                    {
                        ret.AccettaDati = false;
                        Logger.Error("Field 'AccettaDati' inesistente");
                    }

                    try
                    {
                        ret.GestApriChiudi = dr["GestApriChiudi"] != DBNull.Value ? (string)dr["GestApriChiudi"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.GestApriChiudi = "N";
                        Logger.Error("Field 'GestApriChiudi' inesistente");
                    }

                    try
                    {
                        // SuitAddOnType must be stored as smallint to unbox as short; any other
                        // stored type lands in the catch and gives 1.
                        ret.SuitAddOnType = (short)dr["SuitAddOnType"];
                    }
                    catch (Exception)
                    {
                        ret.SuitAddOnType = 1;
                        Logger.Error("Field 'SuitAddOnType' inesistente");
                    }

                    try
                    {
                        ret.GestChiusuraEstesa = dr["GestChiusuraEstesa"] != DBNull.Value ? (string)dr["GestChiusuraEstesa"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.GestChiusuraEstesa = "N";
                        Logger.Error("Field 'GestChiusuraEstesa' inesistente");
                    }

                    try
                    {
                        ret.Cassaforte = dr["Cassaforte"] != DBNull.Value ? (string)dr["Cassaforte"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.Cassaforte = "N";
                        Logger.Error("Field 'Cassaforte' inesistente");
                    }

                    try
                    {
                        // The RiportoSaldo column fills the RiportoSaldoFondoCassa property.
                        ret.RiportoSaldoFondoCassa = dr["RiportoSaldo"] != DBNull.Value ? (string)dr["RiportoSaldo"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.RiportoSaldoFondoCassa = "N";
                        Logger.Error("Field 'RiportoSaldo' inesistente");
                    }

                    try
                    {
                        ret.MatricolaStampante = dr["MatricolaStampante"] != DBNull.Value ? (string)dr["MatricolaStampante"] : "";
                    }
                    catch (Exception)
                    {
                        ret.MatricolaStampante = "";
                        Logger.Error("Field 'MatricolaStampante' inesistente");
                    }

                    try
                    {
                        // A NULL DataRT is represented by DateTime.MinValue, which callers can
                        // test for in place of a missing date.
                        ret.DataRT = dr["DataRT"] == DBNull.Value ? DateTime.MinValue : (DateTime)dr["DataRT"];
                    }
                    catch (Exception)
                    {
                        ret.DataRT = DateTime.MinValue;
                        Logger.Error("Field 'DataRT' inesistente");
                    }

                    // ModificaCard has no try block and is converted with ToString. A NULL
                    // therefore yields an empty string, while a missing column fails the call.
                    ret.ModificaCard = dr["ModificaCard"].ToString();


                    // This call must follow the assignments of Magazzino and Azienda, since both
                    // select the intercompany row; an unmatched pair gives -1.
                    ret.IDIntercompany = this.GetIDIntercompany(ret.Magazzino, ret.Azienda);


                    #region MCE
                    try
                    {
                        ret.MCE_Enabled = dr["MCE_Enabled"] != DBNull.Value ? (string)dr["MCE_Enabled"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.MCE_Enabled = "N";
                        Logger.Error("Field 'MCE_Enabled' inesistente");
                    }

                    try
                    {
                        // NULL or an unreadable value falls back to the Full member of
                        // Utils.TipoChiusuraEstesa, stored as short.
                        ret.TipoChiusuraEstesa = (dr["TipoChiusuraEstesa"] == DBNull.Value) ? (short)Utils.TipoChiusuraEstesa.Full : (short)dr["TipoChiusuraEstesa"];
                    }
                    catch (Exception)
                    {
                        ret.TipoChiusuraEstesa = (short)Utils.TipoChiusuraEstesa.Full;
                        Logger.Error("Campo TipoChiusuraEstesa non configurato");
                    }
                    #endregion MCE

                    #region Cassa Master

                    try
                    {
                        // CassaMaster and IdCassaMaster fall back to N and to an empty string
                        // respectively.
                        ret.CassaMaster = dr["CassaMaster"] != DBNull.Value ? (string)dr["CassaMaster"] : "N";
                    }
                    catch (Exception)
                    {
                        ret.CassaMaster = "N";
                        Logger.Error("Field 'CassaMaster' inesistente");
                    }

                    try
                    {
                        ret.IdCassaMaster = dr["IdCassaMaster"] != DBNull.Value ? (string)dr["IdCassaMaster"] : "";
                    }
                    catch (Exception)
                    {
                        ret.IdCassaMaster = "";
                        Logger.Error("Field 'IdCassaMaster' inesistente");
                    }

                    #endregion
                }
                }


                //Lettura dati configurazione azienda
                sql = "Select * from TD1_OWHS_S1 where WhsCode = @magazzino";
                // The warehouse row is found by the Magazzino read from the till row, so this
                // query depends on the first reader having filled ret.
                using (DbCommand dbCommand = dbAzienda.GetSqlStringCommand(sql))
                {
                    dbAzienda.AddInParameter(dbCommand, "magazzino", DbType.String, ret.Magazzino);
                    using (IDataReader dr = dbAzienda.ExecuteReader(dbCommand))
                    {
                        // As with the till row, a missing warehouse row makes the ListPrezzi
                        // access throw, which the outer catch reports.
                        dr.Read();
                        // ListPrezzi is required and must be stored as int. It has no fallback,
                        // unlike ListPrezzi2 further down, which falls back to -1.
                        ret.Listino = (int)dr["ListPrezzi"];

                        #region Attributi MultiListino

                        try
                        {
                            ret.ListinoMaster = dr["ListinoMaster"] != DBNull.Value ? (string)dr["ListinoMaster"] : "";
                        }
                        catch (Exception)
                        {
                            ret.ListinoMaster = "";
                            Logger.Error("Field 'ListinoMaster' inesistente");
                        }
                        #endregion

                        try
                        {
                            // The TipoArrot column fills TipoArrotondamento, with an empty string
                            // as the fallback.
                            ret.TipoArrotondamento = dr["TipoArrot"] != DBNull.Value ? (string)dr["TipoArrot"] : "";
                        }
                        catch (Exception)
                        {
                            ret.TipoArrotondamento = "";
                            Logger.Error("Field 'TipoArrot' inesistente");
                        }

                        try
                        {
                            ret.Rfid_Default = dr["RfidDefault"] != DBNull.Value ? (string)dr["RfidDefault"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.Rfid_Default = "";
                            Logger.Error("Field 'RfidDefault' inesistente");
                        }

                        try
                        {
                            ret.BOFF_ConsInt = dr["BOFF_ConsInt"] != DBNull.Value ? (string)dr["BOFF_ConsInt"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_ConsInt = "N";
                            Logger.Error("Field 'BOFF_ConsInt' inesistente");
                        }

                        try
                        {
                            ret.BOFF_CambioMagazz = dr["BOFF_CambioMagazz"] != DBNull.Value ? (string)dr["BOFF_CambioMagazz"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_CambioMagazz = "N";
                            Logger.Error("Field 'BOFF_CambioMagazz' inesistente");
                        }

                        try
                        {
                            ret.BOFF_OrdTrasf = dr["BOFF_OrdTrasf"] != DBNull.Value ? (string)dr["BOFF_OrdTrasf"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_OrdTrasf = "N";
                            Logger.Error("Field 'BOFF_OrdTrasf' inesistente");
                        }

                        try
                        {
                            ret.BOFF_RipSostituz = dr["BOFF_RipSostituz"] != DBNull.Value ? (string)dr["BOFF_RipSostituz"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_RipSostituz = "N";
                            Logger.Error("Field 'BOFF_RipSostituz' inesistente");
                        }

                        try
                        {
                            ret.BOFF_RiscMerce = dr["BOFF_RiscMerce"] != DBNull.Value ? (string)dr["BOFF_RiscMerce"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_RiscMerce = "N";
                            Logger.Error("Field 'BOFF_RiscMerce' inesistente");
                        }

                        try
                        {
                            ret.BOFF_TrasfStock = dr["BOFF_TrasfStock"] != DBNull.Value ? (string)dr["BOFF_TrasfStock"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_TrasfStock = "N";
                            Logger.Error("Field 'BOFF_TrasfStock' inesistente");
                        }

                        try
                        {
                            // The PagInDivisa column fills the ModPagInDivisa property.
                            ret.ModPagInDivisa = dr["PagInDivisa"] != DBNull.Value ? (string)dr["PagInDivisa"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.ModPagInDivisa = "N";
                            Logger.Error("Field 'PagInDivisa' inesistente");
                        }

                        try
                        {
                            // CtrlGiacenza and CtrlAlertGiacenza fill ControlloGiacenza and
                            // ControlloAlertGiacenza, both falling back to N.
                            ret.ControlloGiacenza = dr["CtrlGiacenza"] != DBNull.Value ? (string)dr["CtrlGiacenza"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.ControlloGiacenza = "N";
                            Logger.Error("Field 'CtrlGiacenza' inesistente");
                        }

                        try
                        {
                            ret.ControlloAlertGiacenza = dr["CtrlAlertGiacenza"] != DBNull.Value ? (string)dr["CtrlAlertGiacenza"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.ControlloAlertGiacenza = "N";
                            Logger.Error("Field 'CtrlAlertGiacenza' inesistente");
                        }

                        try
                        {
                            // TipoCtrlGiac falls back to an empty string, not to N.
                            ret.TipoControlloGiac = dr["TipoCtrlGiac"] == DBNull.Value ? String.Empty : (string)dr["TipoCtrlGiac"];
                        }
                        catch (Exception)
                        {
                            ret.TipoControlloGiac = String.Empty;
                            Logger.Error("Field TipoCtrlGiac non inizializzata");
                        }

                        try
                        {
                            // ScontrinoSospeso falls back to 2 when NULL or unreadable, and
                            // otherwise must be stored as int.
                            ret.ScontrinoSospeso = (dr["ScontrinoSospeso"] != DBNull.Value) ? (int)(dr["ScontrinoSospeso"]) : 2;
                        }
                        catch (Exception)
                        {
                            ret.ScontrinoSospeso = 2;
                            Logger.Error("Field 'ScontrinoSospeso' inesistente");
                        }

                        try
                        {
                            // CodeNazione is converted with ToString, so any column type is
                            // accepted; the fallback is IT.
                            ret.CodeNazione = dr["CodeNazione"] != DBNull.Value ? dr["CodeNazione"].ToString() : "IT";
                        }
                        catch (Exception)
                        {
                            ret.CodeNazione = "IT";
                            Logger.Error("Field 'CodeNazione' inesistente");
                        }

                        try
                        {
                            // GestioneTaxFree falls back to 0 and must be stored as int to unbox.
                            ret.GestioneTaxFree = dr["GestioneTaxFree"] != DBNull.Value ? (int)dr["GestioneTaxFree"] : 0;
                        }
                        catch (Exception)
                        {
                            ret.GestioneTaxFree = 0;
                            Logger.Error("Field 'GestioneTaxFree' inesistente");
                        }

                        #region usoProcesso

                        try
                        {
                            ret.BOFF_CaricoInt = dr["BOFF_CaricoInt"] != DBNull.Value ? (string)dr["BOFF_CaricoInt"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_CaricoInt = "N";
                            Logger.Error("Field 'BOFF_CaricoInt' inesistente");
                        }

                        try
                        {
                            ret.BOFF_Consegna = dr["BOFF_Consegna"] != DBNull.Value ? (string)dr["BOFF_Consegna"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_Consegna = "N";
                            Logger.Error("Field 'BOFF_Consegna' inesistente");
                        }

                        try
                        {
                            ret.BOFF_ResoF = dr["BOFF_ResoF"] != DBNull.Value ? (string)dr["BOFF_ResoF"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_ResoF = "N";
                            Logger.Error("Field 'BOFF_ResoF' inesistente");
                        }

                        try
                        {
                            ret.UsoVoucherEsclusivo = dr["UsoVoucherEsclusivo"] != DBNull.Value ? (string)dr["UsoVoucherEsclusivo"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.UsoVoucherEsclusivo = "N";
                            Logger.Error("Field 'UsoVoucherEsclusivo' inesistente");
                        }

                        try
                        {
                            // The DatiExddt column fills DatiEstesiDDT, and the log message names
                            // the property instead of the column.
                            ret.DatiEstesiDDT = dr["DatiExddt"] != DBNull.Value ? (string)dr["DatiExddt"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.DatiEstesiDDT = "N";
                            Logger.Error("Field 'DatiEstesiDDT' inesistente");
                        }

                        try
                        {
                            ret.BOFF_CambioTg = dr["BOFF_CambioTg"] != DBNull.Value ? (string)dr["BOFF_CambioTg"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_CambioTg = "N";
                            Logger.Error("Field 'BOFF_CambioTg' inesistente");
                        }

                        try
                        {
                            ret.BOFF_DdtF = dr["BOFF_DdtF"] != DBNull.Value ? (string)dr["BOFF_DdtF"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_DdtF = "N";
                            Logger.Error("Field 'BOFF_DdtF' inesistente");
                        }

                        try
                        {
                            ret.BOFF_OrdrB2C = dr["BOFF_OrdrB2C"] != DBNull.Value ? (string)dr["BOFF_OrdrB2C"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_OrdrB2C = "N";
                            Logger.Error("Field 'BOFF_OrdrB2C' inesistente");
                        }

                        try
                        {
                            ret.BOFF_ResB2C = dr["BOFF_ResB2C"] != DBNull.Value ? (string)dr["BOFF_ResB2C"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.BOFF_ResB2C = "N";
                            Logger.Error("Field 'BOFF_ResB2C' inesistente");
                        }
                        #endregion

                        try
                        {
                            // -1 is the fallback for ListPrezzi2 when it is NULL or unreadable.
                            ret.Listino2 = dr["ListPrezzi2"] != DBNull.Value ? (int)dr["ListPrezzi2"] : -1;
                        }
                        catch (Exception)
                        {
                            ret.Listino2 = -1;
                            Logger.Error("Field 'ListPrezzi2' inesistente");
                        }

                        try
                        {
                            ret.Intercompany = dr["Intercompany"] != DBNull.Value ? (string)dr["Intercompany"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.Intercompany = "N";
                            Logger.Error("Field 'Intercompany' inesistente");
                        }

                        try
                        {
                            ret.Inventario = dr["Inventario"] != DBNull.Value ? (string)dr["Inventario"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.Inventario = "N";
                            Logger.Error("Field 'Inventario' inesistente");
                        }

                        try
                        {
                            ret.PrintGiftOnFP = dr["PrintGiftOnFP"] != DBNull.Value ? (string)dr["PrintGiftOnFP"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.PrintGiftOnFP = "N";
                            Logger.Error("Field 'PrintGiftOnFP' inesistente");
                        }


                        try
                        {
                            // PrintAFOnFP falls back to Y, unlike the neighbouring PrintGiftOnFP
                            // and PrintFidelityOnFP flags, which fall back to N.
                            ret.PrintAFOnFP = dr["PrintAFOnFP"] != DBNull.Value ? (string)dr["PrintAFOnFP"] : "Y";
                        }
                        catch (Exception)
                        {
                            ret.PrintAFOnFP = "Y";
                            Logger.Error("Field 'PrintAFOnFP' inesistente");
                        }

                        try
                        {
                            ret.PrintFidelityOnFP = dr["PrintFidelityOnFP"] != DBNull.Value ? (string)dr["PrintFidelityOnFP"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.PrintFidelityOnFP = "N";
                            Logger.Error("Field 'PrintFidelityOnFP' inesistente");
                        }

                        try
                        {
                            ret.NumerSede = dr["NumerSede"] != DBNull.Value ? (string)dr["NumerSede"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.NumerSede = "N";
                            Logger.Error("Field 'NumerSede' inesistente");
                        }

                        #region Gestione RT Fiscale

                        try
                        {
                            ret.IsRtFiscal = dr["IsRtFiscal"] != DBNull.Value ? (string)dr["IsRtFiscal"] : "N";
                        }
                        catch (Exception)
                        {
                            ret.IsRtFiscal = "N";
                            Logger.Error("Field 'IsRtFiscal' inesistente");
                        }

                        #endregion
                    }
                }

                //Lettura tassi di cambio applicati
                sql = "Select DirectRate from OADM";
                // OADM is read only for DirectRate. Only the first row is used, and when the query
                // returns no row DirectRate is left unassigned here.
                using (DbCommand dbCommand = dbAzienda.GetSqlStringCommand(sql))
                {
                    using (IDataReader dr = dbAzienda.ExecuteReader(dbCommand))
                    {
                        if (dr.Read())
                        {
                            try
                            {
                                ret.DirectRate = dr["DirectRate"] != DBNull.Value ? (string)dr["DirectRate"] : "N";
                            }
                            catch (Exception)
                            {
                                ret.DirectRate = "N";
                                Logger.Error("Field 'DirectRate' inesistente");
                            }
                        }
                    }
                }

                //Lettura codice GiftCard
                sql = "Select isnull(Tipo, '') as TipoV, * from TD1_GIFTCARD_CFG ";
                // The ISNULL alias TipoV turns a NULL Tipo into an empty string, so the comparison
                // below never sees DBNull.
                using (DbCommand dbCommand = dbAzienda.GetSqlStringCommand(sql))
                {
                    // This outer try makes the gift-card settings optional. If the query itself
                    // fails, ModPag_GiftCard is set to an empty string, nothing is logged, and the
                    // configuration is still returned.
                    try
                    {
                        using (IDataReader dr = dbAzienda.ExecuteReader(dbCommand))
                        {
                            // Each row overwrites the earlier value of its kind, and the query has
                            // no ORDER BY. When several rows share a kind, the one returned last
                            // decides the value.
                            while (dr.Read())
                            {
                                try
                                {
                                    string tipoV = dr["TipoV"].ToString();
                                    // Rows of type A supply ModPag_AccontoFinanziario, and rows of
                                    // any other type, including an empty one, supply
                                    // ModPag_GiftCard. For example, rows (A, P1) and then (empty,
                                    // P2) give AccontoFinanziario P1 and GiftCard P2.
                                    if (tipoV.Equals("A"))
                                    {
                                        ret.ModPag_AccontoFinanziario = dr["ModPag_GiftCard"] != DBNull.Value ? (string)dr["ModPag_GiftCard"] : "";
                                    }
                                    else
                                    {
                                        ret.ModPag_GiftCard = dr["ModPag_GiftCard"] != DBNull.Value ? (string)dr["ModPag_GiftCard"] : "";
                                    }

                                }
                                catch (Exception)
                                {
                                    // A failing row clears ModPag_GiftCard even when that row was
                                    // of type A, and the loop moves on to the next row.
                                    ret.ModPag_GiftCard = "";
                                    Logger.Error("Field 'ModPag_GiftCard' inesistente");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                        ret.ModPag_GiftCard = "";
                    }
                }


            }
            catch (Exception ex)
            {
                // The fault sent to the client includes the original exception's message, unlike
                // SetClientData, which sends a fixed text.
                Logger.Error(ex);
                throw new FaultException("Errore durante il reperimento dei dati DBConfiguration: " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the SYS_WHSINTERCOMP ID for a warehouse in the named company database. It
        /// returns -1 when no row matches or the ID is NULL, and it does not catch exceptions, so
        /// inside GetDBConfiguration they reach that method's outer catch.
        /// </summary>
        private int GetIDIntercompany(string whsCode, string azienda)
        {
            int ret = -1;
            Database dbClient = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string sql = "Select isnull(ID, -1)\r\n" +
                          "from SYS_WHSINTERCOMP\r\n" +
                          "where WhsCode = @whscode and DBSAP = @dbname";
            using (DbCommand dbCommand = dbClient.GetSqlStringCommand(sql))
            {
                dbClient.AddInParameter(dbCommand, "whscode", DbType.String, whsCode);
                dbClient.AddInParameter(dbCommand, "dbname", DbType.String, azienda);
                using (IDataReader dr = dbClient.ExecuteReader(dbCommand))
                {
                    if (dr.Read())
                    {
                        // The cast unboxes, so the ID column must be int; the isnull in the query
                        // keeps DBNull out of this cast.
                        ret = (int)dr[0];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Tells a till whether it is flagged for deletion. The result is true only when ToDrop is
        /// exactly Y, compared case-sensitively.
        /// </summary>
        public bool CheckWipe(int SOAID)
        {
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string sql = "Select ToDrop from TD1_SYNC_T where SOA_ID = @soaid";
            string toDeleteString;
            using (DbCommand dbCommand = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(dbCommand, "soaid", DbType.Int32, SOAID);
                toDeleteString = (string)db.ExecuteScalar(dbCommand);
            }
            return toDeleteString.Equals("Y");
        }


        /// <summary>
        /// Reports whether a new registration has been requested for the till. A NULL
        /// RegistraClient reads as N through isnull, so the result is true only for Y.
        /// </summary>
        public bool CheckNewRegistrationRequest(int SOAID)
        {
            Database db = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            // with(nolock) reads without taking shared locks, so the flag can be read while
            // another transaction updates the row, possibly seeing an uncommitted value.
            string sql = "Select isnull(RegistraClient, 'N') as RegistraClient from TD1_SYNC_T with(nolock) where SOA_ID = @soaid";
            string registerString;
            using (DbCommand dbCommand = db.GetSqlStringCommand(sql))
            {
                db.AddInParameter(dbCommand, "soaid", DbType.Int32, SOAID);
                registerString = (string)db.ExecuteScalar(dbCommand);
            }
            return registerString.Equals("Y");
        }

    }


}
