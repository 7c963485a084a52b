-- Example data for the company DEMO: its till 1 and two data packages whose files run.sh makes.
INSERT INTO belvatro_common.TD1_SYNC_T (SOA_ID, Azienda, Magazzino, MagazzinoVis, ToDrop, Disabled, RegistraClient)
VALUES (1, 'DEMO', '01', '01', 'N', 'N', 'N');
INSERT INTO belvatro_common.TD1_SYNC_PACK (ID_PACK) VALUES (1), (2);
INSERT INTO td1_packupdate (ID, SOA_ID, Descrizione, Tipo, DimensioneTotale, Stato, PathPack) VALUES
    (1, 1, 'Anagrafica articoli', 0, 100000, 'D', '/tmp/belvatro-example/packs/pack1.dat'),
    (2, 1, 'Listini', 1, 70000, 'D', '/tmp/belvatro-example/packs/pack2.dat');
