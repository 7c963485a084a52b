-- Schema of the BELVATRO_COMMON database: the tables and columns that src/ reads and writes.
CREATE TABLE TD1_SYNC_T (
    SOA_ID int NOT NULL PRIMARY KEY,
    Azienda varchar(100),
    Magazzino varchar(8),
    MagazzinoVis varchar(8),
    SyncSoa varchar(100),
    Porta_SyncSoa int,
    SyncSoa2 varchar(100),
    Porta_SyncSoa2 int,
    SyncSoa3 varchar(100),
    Porta_SyncSoa3 int,
    TimeOut bigint,
    DimParti int,
    MaxChoose bigint,
    PriceDec int,
    HostName varchar(100),
    DB_Dimension bigint,
    Disk_Space bigint,
    Version varchar(50),
    VersionRetail varchar(50),
    SistemaOperativo varchar(100),
    NumCassa smallint,
    Stato varchar(10),
    ToDrop char(1),
    Disabled char(1),
    RegistraClient char(1),
    RegistrazioneClient datetime,
    AccettaDati char(1),
    GestApriChiudi char(1),
    GestChiusuraEstesa char(1),
    Cassaforte char(1),
    RiportoSaldo char(1),
    MCE_Enabled char(1),
    TipoChiusuraEstesa smallint,
    CassaMaster char(1),
    IdCassaMaster varchar(20)
);

CREATE TABLE TD1_SYNC_AZIENDA (
    Azienda varchar(100) NOT NULL PRIMARY KEY,
    SuitAddOnType smallint,
    CtgImg1 int,
    CtgImg2 int,
    ControlloFido char(1),
    ModificaCard char(1),
    MatricolaStampante varchar(50),
    DataRT datetime
);

CREATE TABLE SYS_WHSINTERCOMP (
    ID int,
    WhsCode varchar(8),
    DBSAP varchar(100)
);

CREATE TABLE td1_soa_user (
    TD1File image
);

CREATE TABLE TD1_SYNC_PACK (
    ID_PACK int
);
