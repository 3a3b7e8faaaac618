#!/usr/bin/env bash
# Builds and starts the service: PostgreSQL (with db/schema.sql loaded into a new database), the SQL Server
# stand-in, the FTP server, fastcgi-mono-server4 and nginx. Each pid goes to .run/*.pid; scripts/stop.sh ends them.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
mkdir -p "$run/ftp"
cd "$run"

dotnet build "$root/src/FenviTo/FenviTo.csproj" -nologo -v q
dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -c Release -nologo -v q

wait_for() {  # wait_for <what> <seconds> <command...>
    local what=$1 seconds=$2; shift 2
    for ((i = 0; i < seconds; i++)); do "$@" >/dev/null 2>&1 && return 0; sleep 1; done
    echo "$what did not start" >&2; return 1
}

# PostgreSQL: the cluster, the login and the database that Web.config names.
read -r version cluster _ < <(pg_lsclusters -h | head -1)
if ! pg_ctlcluster "$version" "$cluster" status >/dev/null 2>&1; then
    pg_ctlcluster "$version" "$cluster" start
    head -1 "/var/lib/postgresql/$version/$cluster/postmaster.pid" > postgresql.pid
fi
as_postgres() { runuser -u postgres -- psql -tAc "$1"; }
[ "$(as_postgres "select 1 from pg_roles where rolname = 'torrarel'")" = 1 ] ||
    as_postgres "create role torrarel login password 'torrarel'"
if [ "$(as_postgres "select 1 from pg_database where datname = 'CM_Public'")" != 1 ]; then
    as_postgres 'create database "CM_Public" owner torrarel'
    PGPASSWORD=torrarel psql -q -h 127.0.0.1 -U torrarel -d CM_Public -v ON_ERROR_STOP=1 -f "$root/db/schema.sql"
fi

start() {  # start <name> <command...>: in the background, its pid in <name>.pid
    local name=$1; shift
    setsid "$@" > "$name.log" 2>&1 < /dev/null &
    echo $! > "$name.pid"
}
start sqlserver dotnet "$root/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" 1433 127.0.0.1:5432
start ftp /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$run/ftp" -u FTP_USER_PLACEHOLDER -P FTP_PASSWORD_PLACEHOLDER
start fastcgi fastcgi-mono-server4 --applications=/:"$root/src/FenviTo" --socket=tcp:127.0.0.1:9000
start nginx nginx -p "$root" -c "$root/scripts/nginx.conf"
wait_for "The SQL Server stand-in" 30 bash -c '</dev/tcp/127.0.0.1/1433'
wait_for "The FTP server" 30 bash -c '</dev/tcp/127.0.0.1/2121'
wait_for "The service" 180 curl -s -o /dev/null http://127.0.0.1:8080/TorrarelService.svc?wsdl
echo "TorrarelService: http://127.0.0.1:8080/TorrarelService.svc"
