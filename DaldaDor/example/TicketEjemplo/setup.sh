#!/bin/sh
# The example's data: database ticket_ejemplo, table empresa(id, logo) holding logo.png as Base64 text, and the
# user the example connects as (App.config). Run as root (mysql through the unix socket).
set -e
cd "$(dirname "$0")"
mysql <<SQL
CREATE DATABASE IF NOT EXISTS ticket_ejemplo;
CREATE TABLE IF NOT EXISTS ticket_ejemplo.empresa (id INT PRIMARY KEY, logo LONGTEXT);
REPLACE INTO ticket_ejemplo.empresa VALUES (1, '$(base64 -w0 logo.png)');
CREATE USER IF NOT EXISTS 'ticket'@'127.0.0.1' IDENTIFIED BY 'ticket';
GRANT SELECT ON ticket_ejemplo.* TO 'ticket'@'127.0.0.1';
SQL
