#!/usr/bin/env bash
# Installs Mono and MariaDB when missing, starts MariaDB, and creates the database and its user.
# The tables are made by DbModelChecker (the example and the tests run it), not here.
set -e
if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS sytevio;
CREATE USER IF NOT EXISTS 'sytevio'@'localhost' IDENTIFIED BY 'sytevio';
GRANT ALL PRIVILEGES ON sytevio.* TO 'sytevio'@'localhost';"
