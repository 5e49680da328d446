#!/usr/bin/env bash
# Installs what is missing, builds, and starts MariaDB, fastcgi-mono-server4 and nginx on http://127.0.0.1:8080/.
# "./start.sh stop" stops the web servers it started (and MariaDB, if it started it).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN=/tmp/promotolim
mkdir -p "$RUN"

if [ "${1:-}" = stop ]; then
    [ -f "$RUN/nginx.pid" ] && nginx -c "$ROOT/nginx.conf" -s stop || true
    [ -f "$RUN/mono.pid" ] && kill "$(cat "$RUN/mono.pid")" 2>/dev/null || true
    [ -f "$RUN/mariadb.started" ] && service mariadb stop >/dev/null || true
    rm -f "$RUN/mono.pid" "$RUN/mariadb.started"
    exit 0
fi

if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-fastcgi-server4 nginx-light mariadb-server
fi

dotnet build "$ROOT/src/PromotionToLIM.csproj"
# The Loyalty service stand-in reads the database with the build's MySql.Data and its dependencies.
mkdir -p "$ROOT/stubs/LoyaltyService/bin"
find "$ROOT/src/bin" -name '*.dll' ! -name 'PromotionToLIM.dll' -exec cp {} "$ROOT/stubs/LoyaltyService/bin/" \;

if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
    touch "$RUN/mariadb.started"
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS posmysql CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'promotolim'@'localhost' IDENTIFIED BY 'promotolim';
    GRANT ALL ON posmysql.* TO 'promotolim'@'localhost';"
mariadb posmysql < "$ROOT/db/redeempointsetting.sql"

if [ ! -f "$RUN/mono.pid" ] || ! kill -0 "$(cat "$RUN/mono.pid")" 2>/dev/null; then
    fastcgi-mono-server4 "/applications=/:$ROOT/src/,/LoyaltyService:$ROOT/stubs/LoyaltyService/" /socket=tcp:127.0.0.1:9000 >"$RUN/mono.log" 2>&1 &
    echo $! > "$RUN/mono.pid"
fi
[ -f "$RUN/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null || nginx -c "$ROOT/nginx.conf"

# Mono compiles the page on its first request: wait until it answers.
for i in $(seq 1 120); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/PromotionToLIM/PromotionToLIM.aspx; then
        echo "Up: http://127.0.0.1:8080/PromotionToLIM/PromotionToLIM.aspx"
        exit 0
    fi
    sleep 1
done
echo "The page did not answer; see $RUN/mono.log" >&2
exit 1
