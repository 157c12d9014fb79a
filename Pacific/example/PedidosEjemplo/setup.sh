#!/usr/bin/env bash
# Prepares the example's bin folder: db/setup.sh (database, Delfin.mdb, DELFIN.INI) plus the example's catalog
# (datos.sql). Run as root, like db/setup.sh:  setup.sh [binFolder] [dbName]   (dbName defaults to pedidos_ejemplo)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="${1:-$here/bin/Debug}"
db="${2:-pedidos_ejemplo}"
"$here/../../../db/setup.sh" "$bin" "$db"
${MYSQL:-mysql} "$db" < "$here/datos.sql"
