#!/usr/bin/env bash
# Starts the two Forest servers of the data-check example (see Elritec.ini): the store's on port
# 7495 over the machine's MariaDB, and head office's on 7496 over a second MariaDB in
# /tmp/datacheck_example. Each gets database dbchk1 with the store schema (lorlaVia/SQL) and
# data.sql; head office also gets remote.sql. Stop them with: kill $(cat /tmp/datacheck_example/*.pid)
set -euo pipefail
cd "$(dirname "$0")"
dir=/tmp/datacheck_example
root=../..
[ -d $dir/data ] || mariadb-install-db --user=root --datadir=$dir/data --auth-root-authentication-method=socket >/dev/null
mariadbd --no-defaults --user=root --datadir=$dir/data --socket=$dir/mysqld.sock --skip-networking \
  --character-set-server=utf8mb4 --pid-file=$dir/mariadb.pid >$dir/mariadb.log 2>&1 &
for i in $(seq 50); do mariadb -S $dir/mysqld.sock -e 'select 1' >/dev/null 2>&1 && break; sleep 0.2; done
dotnet build $root/stubs/ForestServer -v q -nologo >/dev/null
for side in local remote; do
  sock=/run/mysqld/mysqld.sock; [ $side = remote ] && sock=$dir/mysqld.sock
  { echo 'drop database if exists dbchk1; create database dbchk1; use dbchk1;'
    cat $root/lorlaVia/SQL/MariaDB/public/table/*.sql $root/lorlaVia/SQL/MariaDB/db500001/table/*.sql data.sql
    [ $side = remote ] && cat remote.sql || true; } | mariadb -S $sock
  port=7495; [ $side = remote ] && port=7496
  mono $root/stubs/ForestServer/bin/Debug/net48/ForestServer.exe $port dbchk1 "Server=$sock;Protocol=Unix;User ID=root" >$dir/$side.log 2>&1 &
  echo $! >$dir/$side.pid
done
echo "store server on 7495, head office on 7496 (logs in $dir)"
