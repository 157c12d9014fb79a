-- The registry behind Delfin.mdb (opened through the JetOleDb stand-in as an SQLite file): one row per company,
-- with the provider of its database (MOTORDEDATOS 2 OleDb, 3 SqlClient, 4 Odbc) and its connection string.
-- CONX_DP: connection of an external permissions database; empty means the company's own.
CREATE TABLE tblEmpresas (
  NUM_EMP      SMALLINT PRIMARY KEY,
  NOM_EMP      VARCHAR(100) NOT NULL,
  NOM_COM      VARCHAR(100),
  MOTORDEDATOS SMALLINT NOT NULL,
  CONEXION     VARCHAR(255) NOT NULL,
  CONX_DP      VARCHAR(255) NOT NULL DEFAULT ''
);
