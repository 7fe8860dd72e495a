#!/usr/bin/env bash
# Sets up what the service needs on this machine (Debian 12, run as root, no systemd):
# MariaDB with the plaza database, the signing key, sshd for SFTP and the gateway stand-in.
# Safe to run again: it installs, creates and starts only what is missing.
set -euo pipefail

ROOT=$(cd "$(dirname "$0")" && pwd)
DRIVE=/var/tmp/plaza
GATEWAY_DIR=$DRIVE/gateway
SSHD_DIR=/etc/ssh/plaza
DB_USER='<DB_USER>'
DB_PASSWORD='<DB_PASSWORD>'

say() { echo "setup: $*"; }
fail() { echo "setup: FAILED: $*" >&2; exit 1; }
# True when something accepts TCP connections on 127.0.0.1:$1.
listening() { timeout 2 bash -c "exec 3<>/dev/tcp/127.0.0.1/$1" 2>/dev/null; }

[ "$(id -u)" = 0 ] || fail "run as root"

# MariaDB reads this before its first start; the given SQL names one table in two cases.
mkdir -p /etc/mysql/mariadb.conf.d
cat > /etc/mysql/mariadb.conf.d/60-plaza.cnf <<'EOF'
[mysqld]
lower_case_table_names = 1
bind-address = 127.0.0.1
port = 3306
EOF

# Packages, only when missing.
missing=()
for p in mariadb-server mariadb-client openssh-server openssl; do
    [ "$(dpkg-query -W -f='${Status}' "$p" 2>/dev/null)" = "install ok installed" ] || missing+=("$p")
done
command -v python3 >/dev/null || missing+=(python3)
if [ ${#missing[@]} -gt 0 ]; then
    say "installing ${missing[*]}"
    # Keep the packages' own scripts from starting servers: this script starts them itself.
    policy_made=0
    if [ ! -e /usr/sbin/policy-rc.d ]; then
        printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
        chmod +x /usr/sbin/policy-rc.d
        policy_made=1
    fi
    apt-get update -qq || fail "apt-get update"
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null \
        || fail "apt-get install ${missing[*]}"
    if [ "$policy_made" = 1 ]; then rm -f /usr/sbin/policy-rc.d; fi
fi

mkdir -p "$DRIVE" "$GATEWAY_DIR"

# MariaDB
if ! mariadb-admin ping >/dev/null 2>&1; then
    if [ ! -d /var/lib/mysql/mysql ]; then
        say "initialising the MariaDB data folder"
        mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null || fail "mariadb-install-db"
    fi
    say "starting MariaDB"
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe >/dev/null 2>&1 < /dev/null &
    for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
    mariadb-admin ping >/dev/null 2>&1 || fail "MariaDB does not answer"
fi
# A server started before the conf file existed has lower_case_table_names 0: restart it.
# (MariaDB's own tables are lower case, so a data folder made before the setting stays usable.)
if [ "$(mariadb -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
    say "restarting MariaDB with lower_case_table_names=1"
    mariadb-admin shutdown
    for _ in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 || break; sleep 1; done
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe >/dev/null 2>&1 < /dev/null &
    for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
    [ "$(mariadb -N -e 'SELECT @@lower_case_table_names' 2>/dev/null)" = 1 ] || fail "MariaDB restart"
fi

say "loading the plaza database"
mariadb <<EOF || fail "database or account"
CREATE DATABASE IF NOT EXISTS plaza CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON plaza.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON plaza.* TO '$DB_USER'@'127.0.0.1';
EOF
for f in schema procedures seed; do
    mariadb plaza < "$ROOT/src/Database/$f.sql" || fail "loading src/Database/$f.sql"
done

# Signing key: Drive/Keys/ssl.crt and Drive/Keys/plaza.pfx with the settings' PrivateKeyPassword.
KEYS=$DRIVE/Keys
pw=$(python3 -c 'import json,sys; print(json.load(open(sys.argv[1]))["PrivateKeyPassword"])' "$ROOT/src/appsettings.json") \
    || fail "PrivateKeyPassword not readable from src/appsettings.json"
mkdir -p "$KEYS"
if ! openssl pkcs12 -in "$KEYS/plaza.pfx" -passin "pass:$pw" -noout >/dev/null 2>&1 || [ ! -f "$KEYS/ssl.crt" ]; then
    say "making the signing key"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=plaza" \
        -keyout "$KEYS/plaza.key" -out "$KEYS/ssl.crt" >/dev/null 2>&1 || fail "openssl req"
    openssl pkcs12 -export -in "$KEYS/ssl.crt" -inkey "$KEYS/plaza.key" -passout "pass:$pw" \
        -out "$KEYS/plaza.pfx" || fail "openssl pkcs12"
    rm -f "$KEYS/plaza.key"
fi

# SFTP: the account whose home holds Inbound/Images, and sshd with its own config on 2222.
id plazasftp >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin plazasftp
echo 'plazasftp:plazasftp-pw' | chpasswd
install -d -o plazasftp -g plazasftp /home/plazasftp/Inbound /home/plazasftp/Inbound/Images
mkdir -p "$SSHD_DIR" /run/sshd
for t in ed25519 rsa; do
    [ -f "$SSHD_DIR/ssh_host_${t}_key" ] || ssh-keygen -q -N '' -t "$t" -f "$SSHD_DIR/ssh_host_${t}_key"
done
cat > "$SSHD_DIR/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port 2222
HostKey $SSHD_DIR/ssh_host_ed25519_key
HostKey $SSHD_DIR/ssh_host_rsa_key
PidFile /run/sshd-plaza.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers plazasftp
Subsystem sftp internal-sftp
ForceCommand internal-sftp
EOF
if ! listening 2222; then
    say "starting sshd on 127.0.0.1:2222"
    /usr/sbin/sshd -f "$SSHD_DIR/sshd_config" || fail "sshd"
    for _ in $(seq 10); do listening 2222 && break; sleep 1; done
    listening 2222 || fail "sshd does not listen on 2222"
fi

# Gateway stand-in on 127.0.0.1:18080.
if listening 18080; then
    :
elif [ -f "$ROOT/stubs/gateway.py" ]; then
    say "starting the gateway stand-in on 127.0.0.1:18080"
    GATEWAY_PORT=18080 GATEWAY_DIR=$GATEWAY_DIR setsid nohup python3 "$ROOT/stubs/gateway.py" \
        >> "$GATEWAY_DIR/gateway.log" 2>&1 < /dev/null &
    for _ in $(seq 20); do listening 18080 && break; sleep 0.5; done
    listening 18080 || fail "gateway stand-in does not answer (see $GATEWAY_DIR/gateway.log)"
else
    say "stubs/gateway.py not there yet: gateway stand-in not started"
fi

say "ready (MariaDB 127.0.0.1:3306 database plaza, sshd 127.0.0.1:2222, gateway 127.0.0.1:18080)"
