#!/usr/bin/env bash
# Starts MariaDB when it is not running, then creates the database (default: gradebook) from
# src/schema.sql and the login teacher / school for it, where they are missing.
set -eu
db=${1:-gradebook}
top=$(cd "$(dirname "$0")/.." && pwd)
if ! mysqladmin -u root status >/dev/null 2>&1; then
  (service mariadb start || (mysqld_safe --user=mysql >/dev/null 2>&1 &)) >/dev/null 2>&1 || true
  for i in $(seq 60); do mysqladmin -u root status >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` DEFAULT CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'teacher'@'localhost' IDENTIFIED BY 'school';
CREATE USER IF NOT EXISTS 'teacher'@'127.0.0.1' IDENTIFIED BY 'school';
GRANT ALL PRIVILEGES ON \`$db\`.* TO 'teacher'@'localhost';
GRANT ALL PRIVILEGES ON \`$db\`.* TO 'teacher'@'127.0.0.1';
SQL
mysql -u root "$db" < "$top/src/schema.sql"
