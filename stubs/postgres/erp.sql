-- Stand-in for the ERP's own tables of a company database that src/ reads, with only the columns
-- it reads: loaded beside sql/company.sql.
CREATE TABLE OWHS (WhsCode varchar(8) NOT NULL PRIMARY KEY);
CREATE TABLE OADM (DirectRate char(1));
