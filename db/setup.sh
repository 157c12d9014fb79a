#!/usr/bin/env bash
# Prepares a program's bin folder to run on this machine:
#   db/setup.sh <binFolder> [dbName] [attendanceDbName]   (dbName defaults to "enterprise"; run as a user that `mysql` lets in as root)
# 1. (Re)creates the MariaDB database <dbName> from db/empresa.sql, with a user <dbName> (password DB_PASSWORD,
#    default "enterprise") that may use it from 127.0.0.1.
# 2. Creates <binFolder>/Delfin.mdb (the SQLite file the JetOleDb stand-in opens) from db/delfin.sql, with company 1
#    on that database: MOTORDEDATOS=4 (ODBC) and an ODBC connection string on 127.0.0.1.
# 3. Writes <binFolder>/DELFIN.INI (Pacific's) only if the program ships none.
# 4. Writes the ODBC system DSN <dbName> (/etc/odbc.ini) on that database.
# 5. With attendanceDbName: (re)creates that MariaDB database from db/asistencia.sql (payroll), for the same user.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="${1:?usage: db/setup.sh <binFolder> [dbName]}"
db="${2:-enterprise}"
pw="${DB_PASSWORD:-enterprise}"
mysql="${MYSQL:-mysql}"
[[ "$db" =~ ^[A-Za-z0-9_]+$ ]] || { echo "dbName: letters, digits and _ only" >&2; exit 2; }
[[ "$pw" =~ ^[A-Za-z0-9_]+$ ]] || { echo "DB_PASSWORD: letters, digits and _ only" >&2; exit 2; }
mkdir -p "$bin"

$mysql <<SQL
DROP DATABASE IF EXISTS \`$db\`;
CREATE DATABASE \`$db\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$db'@'127.0.0.1' IDENTIFIED BY '$pw';
CREATE USER IF NOT EXISTS '$db'@'localhost' IDENTIFIED BY '$pw';
ALTER USER '$db'@'127.0.0.1' IDENTIFIED BY '$pw';
ALTER USER '$db'@'localhost' IDENTIFIED BY '$pw';
GRANT ALL PRIVILEGES ON \`$db\`.* TO '$db'@'127.0.0.1', '$db'@'localhost';
SQL
$mysql "$db" < "$here/empresa.sql"

rm -f "$bin/Delfin.mdb"
python3 - "$bin/Delfin.mdb" "$here/delfin.sql" "$db" "$pw" <<'PY'
import sqlite3, sys
mdb, sql, db, pw = sys.argv[1:]
con = sqlite3.connect(mdb)
con.executescript(open(sql).read())
con.execute("INSERT INTO tblEmpresas (NUM_EMP, NOM_EMP, NOM_COM, MOTORDEDATOS, CONEXION) VALUES (?, ?, ?, ?, ?)",
            (1, "EMPRESA DE PRUEBA", "EMPRESA DE PRUEBA", 4,
             "Driver={MariaDB Unicode};Server=127.0.0.1;Database=%s;Uid=%s;Pwd=%s;" % (db, db, pw)))
con.commit()
con.close()
PY

# The plainest working settings are those Pacific ships.
if ! ls "$bin" | grep -qix 'delfin.ini'; then
  cp "$here/../Pacific/DELFIN.INI" "$bin/DELFIN.INI"
fi
# 4. An ODBC system DSN named <dbName> on the database, for code that connects with "DSN=" + name (LorroRo's
#    FacturaElectronica8 and its builders, the Factura Web service).
dsn="$(mktemp)"
printf '[%s]\nDriver=MariaDB Unicode\nServer=127.0.0.1\nDatabase=%s\nUser=%s\nPassword=%s\n' "$db" "$db" "$db" "$pw" > "$dsn"
odbcinst -u -s -l -n "$db" >/dev/null 2>&1 || true
odbcinst -i -s -l -f "$dsn" >/dev/null
rm -f "$dsn"

# 5. The attendance (payroll) database, the second connection of LorroRo's FacturaElectronica8.
asis="${3:-}"
if [ -n "$asis" ]; then
  [[ "$asis" =~ ^[A-Za-z0-9_]+$ ]] || { echo "attendanceDbName: letters, digits and _ only" >&2; exit 2; }
  $mysql <<SQL
DROP DATABASE IF EXISTS \`$asis\`;
CREATE DATABASE \`$asis\` CHARACTER SET utf8mb4;
GRANT ALL PRIVILEGES ON \`$asis\`.* TO '$db'@'127.0.0.1', '$db'@'localhost';
SQL
  $mysql "$asis" < "$here/asistencia.sql"
  echo "attendance database $asis (user $db)"
fi

echo "$bin: Delfin.mdb -> MariaDB database $db (ODBC, 127.0.0.1); ODBC DSN $db"
