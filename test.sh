#!/usr/bin/env bash
# Runs the tests: starts a MariaDB server of its own on 127.0.0.1 for the MySQL tests, runs
# dotnet test, stops that server and exits with dotnet test's exit code.
set -u
cd "$(dirname "$0")"
port=${MARIADB_PORT:-33061}

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server || exit 1
fi
export PATH="$PATH:/usr/sbin"

dir=$(mktemp -d)
mariadb-install-db --user="$(id -un)" --datadir="$dir/data" --auth-root-authentication-method=socket >"$dir/install.log" 2>&1 \
  || { cat "$dir/install.log"; exit 1; }
mariadbd --no-defaults --user="$(id -un)" --datadir="$dir/data" --socket="$dir/mysql.sock" \
  --bind-address=127.0.0.1 --port="$port" --pid-file="$dir/mariadbd.pid" >"$dir/server.log" 2>&1 &
server=$!

for i in $(seq 1 60); do
  mariadb-admin --no-defaults --socket="$dir/mysql.sock" -uroot ping >/dev/null 2>&1 && break
  kill -0 "$server" 2>/dev/null || { cat "$dir/server.log"; exit 1; }
  sleep 1
done
mariadb --no-defaults --socket="$dir/mysql.sock" -uroot <<'SQL' || { kill "$server"; exit 1; }
CREATE DATABASE wheels_test;
CREATE USER 'wheels'@'127.0.0.1' IDENTIFIED BY 'wheels';
GRANT ALL ON wheels_test.* TO 'wheels'@'127.0.0.1';
SQL

export WHEELS_MYSQL="Server=127.0.0.1;Port=$port;Database=wheels_test;Uid=wheels;Pwd=wheels;SslMode=Disabled"
dotnet test tests
code=$?

kill "$server"
wait "$server"
rm -rf "$dir"
exit $code
