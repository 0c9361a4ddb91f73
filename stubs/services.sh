#!/usr/bin/env bash
# Starts what the tasks need, each only when it isn't running: PostgreSQL 15 with the project's
# role and database (schema and sample data loaded when the database is new), the stand-in for the
# handler sequence service (http.server on stubs/handlers), the SMTP sink that prints each message
# to /tmp/rcra/smtp.log, and the folder that stands for the exchange node (/tmp/rcra/node).
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p /tmp/rcra/node
cd /
listening() { (exec 3<> "/dev/tcp/127.0.0.1/$1") 2> /dev/null; }
ready() { pg_isready -q -h 127.0.0.1 && listening 8631 && listening 8625; }
# Asks the server itself: a pid file left by a machine that was stopped can name a live process.
if ! pg_isready -q -h 127.0.0.1; then
    pg_ctlcluster 15 main start || true
fi
if ! listening 8631; then
    nohup python3 -m http.server 8631 --bind 127.0.0.1 --directory "$here/handlers" > /tmp/rcra/http.log 2>&1 &
fi
if ! listening 8625; then
    nohup python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:8625 > /tmp/rcra/smtp.log 2>&1 &
fi
for i in $(seq 50); do ready && break; sleep 0.2; done
if ! ready; then
    echo "services did not start" >&2
    exit 1
fi
if [ -z "$(su postgres -c "psql -tAc \"select 1 from pg_database where datname = 'rcra'\"")" ]; then
    su postgres -c "psql -q -c \"create role rcra login password 'rcra'\" -c 'create database rcra owner rcra'"
    PGPASSWORD=rcra psql -q -h 127.0.0.1 -U rcra -d rcra -f "$here/../src/schema.sql" -f "$here/sample.sql"
fi
