#!/bin/bash
# MariaDB for the NTS agent stand-in (database `ntsagent`, hosts.md 6):  mariadb.sh start DATADIR
# Initialises DATADIR once, then runs mariadbd in the foreground (exec, so the caller's $! is its PID) on
# 127.0.0.1:3306 with its socket and pid file in DATADIR. On every start the init file makes database ntsagent
# and gives root@localhost and root@127.0.0.1 the password of the NtsAgentMySql connection string in web/Web.config.
[ "$1" = start ] && [ -n "$2" ] || { echo "usage: $0 start DATADIR" >&2; exit 2; }
D=$(realpath -m "$2")
PW='<password>'
if (echo > /dev/tcp/127.0.0.1/3306) 2>/dev/null; then
    echo "mariadb.sh: something already listens on 3306; not starting (and not touching it)" >&2; exit 1
fi
mkdir -p "$D"
if [ ! -d "$D/data/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$D/data" --auth-root-authentication-method=normal \
        --skip-test-db > "$D/install.log" 2>&1 || { cat "$D/install.log" >&2; exit 1; }
fi
cat > "$D/init.sql" <<SQL
DELETE FROM mysql.global_priv WHERE Host NOT IN ('localhost', '127.0.0.1');
DELETE FROM mysql.proxies_priv WHERE Host NOT IN ('localhost', '127.0.0.1');
FLUSH PRIVILEGES;
CREATE DATABASE IF NOT EXISTS ntsagent;
CREATE USER IF NOT EXISTS 'root'@'127.0.0.1';
ALTER USER 'root'@'localhost' IDENTIFIED BY '$PW';
ALTER USER 'root'@'127.0.0.1' IDENTIFIED BY '$PW';
GRANT ALL PRIVILEGES ON *.* TO 'root'@'127.0.0.1' WITH GRANT OPTION;
SQL
exec mariadbd --no-defaults --user=root --datadir="$D/data" --socket="$D/mariadb.sock" --pid-file="$D/mariadb.pid" \
    --bind-address=127.0.0.1 --port=3306 --skip-name-resolve --init-file="$D/init.sql" --innodb-use-native-aio=0 \
    --innodb-buffer-pool-size=16M
