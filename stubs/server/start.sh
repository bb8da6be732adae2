#!/usr/bin/env bash
# Stand-in of the theatre's backend ("the cloud"): starts MariaDB and the HTTP server over it,
# and returns once the server answers. Safe to run again; works from any directory.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
data="${THEATRE_DATA:-/tmp/theatre-db}"
port="${THEATRE_PORT:-8765}"
sock="$data/mysqld.sock"
dbconn="${THEATRE_DB:-Server=$sock;Protocol=Unix;User ID=root;Database=theatre}"
mkdir -p "$data"

if ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

# Our own MariaDB instance: no /etc/mysql config, socket only, tables in $data/db
# (a folder of its own, so that the server build and logs beside it are not taken for databases).
client=(--no-defaults --socket="$sock" --user=root)
if [ ! -d "$data/db/mysql" ]; then
  mariadb-install-db --no-defaults --user=root --datadir="$data/db" \
    --auth-root-authentication-method=normal --skip-test-db >"$data/install-db.log" 2>&1
fi
if ! mariadb-admin "${client[@]}" ping >/dev/null 2>&1; then
  nohup mariadbd --no-defaults --user=root --datadir="$data/db" --socket="$sock" --skip-networking \
    --pid-file="$data/mariadbd.pid" --log-error="$data/mariadb.log" >/dev/null 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin "${client[@]}" ping >/dev/null 2>&1 && break
    sleep 0.5
  done
  if ! mariadb-admin "${client[@]}" ping >/dev/null 2>&1; then
    echo "MariaDB did not start; see $data/mariadb.log:" >&2
    tail -n 20 "$data/mariadb.log" >&2 || true
    exit 1
  fi
fi
mariadb "${client[@]}" -e "CREATE DATABASE IF NOT EXISTS theatre"
mariadb "${client[@]}" theatre <"$here/schema.sql"

# The HTTP server, built outside the source tree.
dotnet build "$here/server.csproj" -c Release -o "$data/server" --artifacts-path "$data/artifacts" -nologo -v q >"$data/build.log" 2>&1 \
  || { tail -n 30 "$data/build.log" >&2; exit 1; }
if [ -f "$data/server.pid" ]; then
  old="$(cat "$data/server.pid")"
  if kill "$old" 2>/dev/null; then
    for _ in $(seq 50); do kill -0 "$old" 2>/dev/null || break; sleep 0.2; done
  fi
  rm -f "$data/server.pid"
fi
THEATRE_PORT="$port" THEATRE_DB="$dbconn" nohup dotnet "$data/server/server.dll" --contentRoot "$data/server" >"$data/server.log" 2>&1 &
pid=$!
echo "$pid" >"$data/server.pid"
for _ in $(seq 60); do
  kill -0 "$pid" 2>/dev/null || break
  code="$(curl -s -o /dev/null -w '%{http_code}' --max-time 2 -X POST "http://127.0.0.1:$port/getglobal" -d name=x || true)"
  [ "$code" != "000" ] && [ -n "$code" ] && break
  sleep 0.5
done
if ! kill -0 "$pid" 2>/dev/null || [ "$code" = "000" ] || [ -z "$code" ]; then
  echo "The server did not answer; end of $data/server.log:" >&2
  tail -n 30 "$data/server.log" >&2 || true
  exit 1
fi
echo "Theatre backend stand-in listening on http://127.0.0.1:$port (MariaDB socket $sock)"
