#!/bin/sh
# Starts the stand-in for the ticket server: MariaDB with database paradise, and PHP on 127.0.0.1:80.
# Usage: sh stubs/server.sh [file.sql]
set -e
sql=${1:+$(realpath "$1")}
cd "$(dirname "$0")/.."
PATH="$PATH:/usr/sbin:/sbin"

need=0
command -v mariadbd >/dev/null 2>&1 || command -v mysqld >/dev/null 2>&1 || need=1
command -v php >/dev/null 2>&1 && php -m | grep -qi '^mysqli$' || need=1
if [ "$need" = 1 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server php-cli php-mysql
fi

if ! mariadb -e 'select 1' >/dev/null 2>&1; then
    service mariadb start || (nohup mysqld_safe >/tmp/mysqld_safe.log 2>&1 &)
    i=0
    until mariadb -e 'select 1' >/dev/null 2>&1; do
        i=$((i + 1))
        [ "$i" -le 30 ] || { echo "MariaDB did not start" >&2; exit 1; }
        sleep 1
    done
fi

mariadb -e 'DROP DATABASE IF EXISTS paradise; CREATE DATABASE paradise CHARACTER SET utf8mb4'
mariadb paradise < db/schema.sql
if [ -n "$sql" ]; then
    mariadb paradise < "$sql"
fi

grep -qxF '127.0.0.1 www.ticketgateway.example' /etc/hosts \
    || echo '127.0.0.1 www.ticketgateway.example' >> /etc/hosts

url='http://127.0.0.1/zp/mysqlgateway2.php54?query=SELECT%201'
if ! curl -s -o /dev/null "$url"; then
    nohup php -S 127.0.0.1:80 stubs/mysqlgateway2.php >/tmp/ticketgateway.log 2>&1 &
    i=0
    until curl -s -o /dev/null "$url"; do
        i=$((i + 1))
        [ "$i" -le 30 ] || { echo "PHP server did not start, see /tmp/ticketgateway.log" >&2; exit 1; }
        sleep 1
    done
fi
echo "ticket server stand-in ready on http://www.ticketgateway.example/"
