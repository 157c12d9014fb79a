-- Payroll: the attendance/payroll database (FacturaElectronica8's second connection), read by the payroll
-- builders (CFDiBuilderV3/V4.GeneraNomina_PACIFIC) and written back with the stamp (tblRecibosEnc).
-- Created by db/setup.sh when given its third argument. Table names are those the builders use; the server folds case.
CREATE TABLE IF NOT EXISTS tblEmpresa (
  COD_EMPRESA       SMALLINT PRIMARY KEY DEFAULT 1,
  Registro_Patronal VARCHAR(20) NOT NULL DEFAULT '',
  CURP              VARCHAR(18) NOT NULL DEFAULT '',
  RUTA_RECIBOS      VARCHAR(255) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS tblrhDomicilios (
  ID_DOMICILIO INT PRIMARY KEY,
  CALLE        VARCHAR(100), NUMERO_EXT VARCHAR(20), NUMERO_INT VARCHAR(20), COLONIA VARCHAR(60), CODIGOPOSTAL VARCHAR(10),
  LOCALIDAD    VARCHAR(60), MUNICIPIO VARCHAR(60), ESTADO VARCHAR(60), PAIS VARCHAR(60)
);
CREATE TABLE IF NOT EXISTS tblrhPersonas (
  ID_PERSONA        VARCHAR(20) PRIMARY KEY,
  NOMBRE_PERSONA    VARCHAR(120),
  RFC               VARCHAR(13),
  DOMICILIO_PERSONA INT
);
CREATE TABLE IF NOT EXISTS tblRHDepartamentos (ID INT PRIMARY KEY, NOMBRE VARCHAR(60));
CREATE TABLE IF NOT EXISTS tblBancos (ID INT PRIMARY KEY, NOMBRE VARCHAR(60));
-- CLAVE_RIESGO: SAT c_RiesgoPuesto (1 to 5).
CREATE TABLE IF NOT EXISTS tblRHPuestos (ID_PUESTO INT PRIMARY KEY, NOMBRE_PUESTO VARCHAR(60), CLAVE_RIESGO VARCHAR(2));
CREATE TABLE IF NOT EXISTS tblTipoContrato (ID INT PRIMARY KEY, NOMBRE VARCHAR(60));
CREATE TABLE IF NOT EXISTS tblTipoJornada (ID INT PRIMARY KEY, NOMBRE VARCHAR(60));
CREATE TABLE IF NOT EXISTS tblPeriodicidadPago (ID INT PRIMARY KEY, NOMBRE VARCHAR(60));
-- SAT keys as numbers: TIPO_REGIMEN c_TipoRegimen, TIPO_CONTRATO, TIPO_JORNADA, PERIODICIDAD; SEMANAS worked.
CREATE TABLE IF NOT EXISTS tblrhEmpleados (
  ID_PERSONA           VARCHAR(20) PRIMARY KEY,
  CURP                 VARCHAR(18),
  TIPO_REGIMEN         INT,
  NUM_IMSS             VARCHAR(15),
  ID_DEPARTAMENTO      INT,
  CLABE                VARCHAR(18),
  BANCO                INT,
  FECHA_INICIO_LABORAL DATE,
  SEMANAS              DECIMAL(10,2) NOT NULL DEFAULT 0,
  SUELDO_DIARIO        DECIMAL(18,2) NOT NULL DEFAULT 0,
  SDI                  DECIMAL(18,2) NOT NULL DEFAULT 0,
  ID_PUESTO            INT,
  TIPO_CONTRATO        INT,
  TIPO_JORNADA         INT,
  PERIODICIDAD         VARCHAR(2)
);
-- TIPO_NOMINA: O ordinary, E extraordinary.
CREATE TABLE IF NOT EXISTS tblPeriodos (
  ID_PERIODO    INT PRIMARY KEY,
  FECHA_PAGO    DATE, FECHA_INICIAL DATE, FECHA_FINAL DATE,
  NUMERO_DIAS   DECIMAL(10,3) NOT NULL DEFAULT 0,
  TIPO_NOMINA   VARCHAR(1) NOT NULL DEFAULT 'O'
);
-- Kinds of incidence; Tipo is the SAT grouping key (TipoPercepcion, TipoDeduccion, TipoOtroPago, TipoIncapacidad).
CREATE TABLE IF NOT EXISTS tblrhTipoIncidencias (
  Id_Incidencia     INT PRIMARY KEY,
  Tipo              INT,
  Nombre_Incidencia VARCHAR(100)
);
-- One incidence of a kind (Id) for a person and period: Tipo P perception, D deduction, O other payment, I incapacity.
CREATE TABLE IF NOT EXISTS tblIncidencias (
  Id             INT NOT NULL,
  Persona        VARCHAR(20) NOT NULL,
  Periodo        INT NOT NULL,
  Tipo           VARCHAR(1) NOT NULL,
  Importe        DECIMAL(18,2) NOT NULL DEFAULT 0,
  Importe_Exento DECIMAL(18,2) NOT NULL DEFAULT 0,
  Adicional1     VARCHAR(30),
  Hora           DECIMAL(10,2) NOT NULL DEFAULT 0,
  Dias           INT NOT NULL DEFAULT 0,
  PRIMARY KEY (Id, Persona, Periodo)
);
-- The receipt of a person and period; the stamp's UUID, original string and XML (or the broker's error) come back here.
CREATE TABLE IF NOT EXISTS tblRecibosEnc (
  ID_PERSONA      VARCHAR(20) NOT NULL,
  ID_PERIODO      INT NOT NULL,
  FOLIO_RECIBO    VARCHAR(20),
  TIMBRE_UUID     VARCHAR(40) NOT NULL DEFAULT '',
  CADENA_ORIGINAL TEXT,
  XML_CFDI        MEDIUMTEXT,
  MENSAJE         TEXT,
  PRIMARY KEY (ID_PERSONA, ID_PERIODO)
);
INSERT IGNORE INTO tblEmpresa (COD_EMPRESA) VALUES (1);
