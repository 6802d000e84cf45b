#!/bin/bash
# Run as root: installs MariaDB when missing, starts it on loopback, creates the databases and the user
# of the shipped Settings.xml (gamesave) and of the tests (gamesave_test), and loads schema.sql into both.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
for db in gamesave gamesave_test; do
    mariadb -e "CREATE DATABASE IF NOT EXISTS $db;
        CREATE USER IF NOT EXISTS 'gameuser'@'localhost' IDENTIFIED BY 'CHANGE_ME';
        GRANT ALL ON $db.* TO 'gameuser'@'localhost';"
    mariadb "$db" < schema.sql
done
