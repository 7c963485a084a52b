-- Schema of a company database (named by azienda or dbName): the tables and columns that src/
-- reads and writes.
CREATE TABLE TD1_OWHS_S1 (
    WhsCode varchar(8) NOT NULL PRIMARY KEY,
    ListPrezzi int,
    ListPrezzi2 int,
    ListinoMaster varchar(50),
    TipoArrot varchar(10),
    RfidDefault char(1),
    PagInDivisa char(1),
    CtrlGiacenza char(1),
    CtrlAlertGiacenza char(1),
    TipoCtrlGiac varchar(10),
    ScontrinoSospeso int,
    CodeNazione varchar(3),
    GestioneTaxFree int,
    BOFF_ConsInt char(1),
    BOFF_CambioMagazz char(1),
    BOFF_OrdTrasf char(1),
    BOFF_RipSostituz char(1),
    BOFF_RiscMerce char(1),
    BOFF_TrasfStock char(1),
    BOFF_CaricoInt char(1),
    BOFF_Consegna char(1),
    BOFF_ResoF char(1),
    BOFF_CambioTg char(1),
    BOFF_DdtF char(1),
    BOFF_OrdrB2C char(1),
    BOFF_ResB2C char(1),
    UsoVoucherEsclusivo char(1),
    DatiExddt char(1),
    Intercompany char(1),
    Inventario char(1),
    PrintGiftOnFP char(1),
    PrintAFOnFP char(1),
    PrintFidelityOnFP char(1),
    NumerSede char(1),
    IsRtFiscal char(1)
);

CREATE TABLE TD1_GIFTCARD_CFG (
    Tipo char(1),
    ModPag_GiftCard varchar(20)
);

CREATE TABLE td1_packupdate (
    ID int NOT NULL PRIMARY KEY,
    SOA_ID int,
    Descrizione varchar(100),
    Tipo smallint,
    DimensioneTotale int,
    Stato char(1),
    PathPack varchar(260),
    Aggiornamento image,
    DownloadDate datetime,
    UpdateDate datetime,
    FaultDescription varchar(4000)
);

CREATE TABLE TD1_SOFTONE (
    SwUrl varchar(400),
    SwBlob image
);
