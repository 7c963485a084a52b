/*
 * Carries a till's configuration as a plain bag of settable properties, with no logic of its own.
 * Nothing is checked or defaulted here. A property that is never set stays at its type's default:
 * null for the strings, 0 for the numbers, false for AccettaDati and DateTime.MinValue for DataRT.
 * A reader cannot tell an unset value from one that was read as empty or zero.
 */
using System;

namespace BelvaTro.Server.Services.Beans
{
    /// <summary>
    /// A till's whole configuration, as GetDBConfiguration builds it from the sync row, the store
    /// settings, the exchange rates and the gift-card payment codes.
    /// </summary>
    public class DBConfiguration
    {
        public string Azienda { get; set; }
        public string CodCliente { get; set; }
        public string DescrizioneCliente { get; set; }
        public string DescrizioneBreveCliente { get; set; }
        public string ServerCode { get; set; }
        public long DimParti { get; set; }
        public string Magazzino { get; set; }
        public string MagazzinoVis { get; set; }
        public long MaxChoose { get; set; }
        /// <summary>
        /// The three Porta_SyncSoa ports pair by suffix with SyncSoa, SyncSoa2 and SyncSoa3 below,
        /// so keep the three pairs in step when adding or renaming one.
        /// </summary>
        public int Porta_SyncSoa { get; set; }
        public int Porta_SyncSoa2 { get; set; }
        public int Porta_SyncSoa3 { get; set; }
        public int PriceDec { get; set; }
        public string Stato { get; set; }
        public string SyncSoa { get; set; }
        public string SyncSoa2 { get; set; }
        public string SyncSoa3 { get; set; }
        public long TimeOut { get; set; }
        /// <summary>
        /// Disabled and ToDrop are text, not bool, so a reader compares the text itself. In the
        /// tests, the sync row's ToDrop holds Y or N, and CheckWipe is true only for Y.
        /// </summary>
        public string Disabled { get; set; }
        public string ToDrop { get; set; }
        public int CtgImg1 { get; set; }
        public int CtgImg2 { get; set; }
        public string ControlloFido { get; set; }
        /// <summary>
        /// This is the only bool here, since every other yes/no setting is kept as text.
        /// </summary>
        public bool AccettaDati { get; set; }
        public string GestApriChiudi { get; set; }
        /// <summary>
        /// Holds AddOnType's number, 1 for SuitRetail and 2 for SuitCRM, as a short, the width that
        /// Utils.GetAddOnType casts the column through. Casting it back to AddOnType gives the
        /// enum, and any other number casts without error to an unnamed value.
        /// </summary>
        public short SuitAddOnType { get; set; }
        public string GestChiusuraEstesa { get; set; }
        public string Cassaforte { get; set; }
        public string RiportoSaldoFondoCassa { get; set; }
        public string MatricolaStampante { get; set; }
        /// <summary>
        /// It is not nullable, so a missing date can only show as DateTime.MinValue.
        /// </summary>
        public DateTime DataRT { get; set; }
        public string ModificaCard { get; set; }
        public int IDIntercompany { get; set; }
        public string MCE_Enabled { get; set; }
        /// <summary>
        /// Compare Utils.TipoChiusuraEstesa, whose only named member is Full = 1; other numbers
        /// have no name there.
        /// </summary>
        public short TipoChiusuraEstesa { get; set; }
        public string CassaMaster { get; set; }
        public string IdCassaMaster { get; set; }
        public int Listino { get; set; }
        public string ListinoMaster { get; set; }
        public string TipoArrotondamento { get; set; }
        public string Rfid_Default { get; set; }
        public string BOFF_ConsInt { get; set; }
        public string BOFF_CambioMagazz { get; set; }
        public string BOFF_OrdTrasf { get; set; }
        public string BOFF_RipSostituz { get; set; }
        public string BOFF_RiscMerce { get; set; }
        public string BOFF_TrasfStock { get; set; }
        public string ModPagInDivisa { get; set; }
        public string ControlloGiacenza { get; set; }
        public string ControlloAlertGiacenza { get; set; }
        public string TipoControlloGiac { get; set; }
        public int ScontrinoSospeso { get; set; }
        public string CodeNazione { get; set; }
        public int GestioneTaxFree { get; set; }
        public string BOFF_CaricoInt { get; set; }
        public string BOFF_Consegna { get; set; }
        public string BOFF_ResoF { get; set; }
        public string UsoVoucherEsclusivo { get; set; }
        public string DatiEstesiDDT { get; set; }
        public string BOFF_CambioTg { get; set; }
        public string BOFF_DdtF { get; set; }
        public string BOFF_OrdrB2C { get; set; }
        public string BOFF_ResB2C { get; set; }
        /// <summary>
        /// Listino and Listino2 are ints, while ListinoMaster is text.
        /// </summary>
        public int Listino2 { get; set; }
        public string Intercompany { get; set; }
        public string Inventario { get; set; }
        public string PrintGiftOnFP { get; set; }
        public string PrintAFOnFP { get; set; }
        public string PrintFidelityOnFP { get; set; }
        public string NumerSede { get; set; }
        public string IsRtFiscal { get; set; }
        public string DirectRate { get; set; }
        public string ModPag_AccontoFinanziario { get; set; }
        public string ModPag_GiftCard { get; set; }
    }
}
