#!/bin/sh
# Starts stubs/radio-server for a run or the tests: makes a local certificate authority and a
# certificate for the services' host names, has the system and Mono trust that authority, maps
# the host names to this machine in /etc/hosts, and starts the server in the background.
# Needs root. Usage: start.sh [WORKDIR]   (default /tmp/radio-server; the pid goes to WORKDIR/pid)
set -e
here=$(cd "$(dirname "$0")" && pwd)
work=${1:-/tmp/radio-server}
mkdir -p "$work"
hosts=$(python3 "$here/server.py" --print-hosts)

if [ ! -f "$work/server.crt" ] || [ "$(cat "$work/hosts" 2>/dev/null)" != "$hosts" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=radio-server local CA" \
    -keyout "$work/ca.key" -out "$work/ca.crt" >/dev/null 2>&1
  san=$(for h in $hosts localhost; do printf 'DNS:%s,' "$h"; done)
  openssl req -newkey rsa:2048 -nodes -subj "/CN=radio-server" -keyout "$work/server.key" -out "$work/server.csr" >/dev/null 2>&1
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' "${san%,}" > "$work/ext.cnf"
  openssl x509 -req -in "$work/server.csr" -CA "$work/ca.crt" -CAkey "$work/ca.key" -CAcreateserial \
    -days 3650 -extfile "$work/ext.cnf" -out "$work/server.crt" >/dev/null 2>&1
  echo "$hosts" > "$work/hosts"
fi
if ! cmp -s "$work/ca.crt" /usr/local/share/ca-certificates/radio-server.crt; then
  cp "$work/ca.crt" /usr/local/share/ca-certificates/radio-server.crt
  update-ca-certificates >/dev/null
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

line="127.0.0.1 $hosts # radio-server"
if ! grep -qxF "$line" /etc/hosts; then
  # /etc/hosts may be a bind mount, so it is rewritten in place rather than replaced
  grep -v "# radio-server$" /etc/hosts > "$work/hosts.new" || true
  echo "$line" >> "$work/hosts.new"
  cat "$work/hosts.new" > /etc/hosts
fi

if [ -f "$work/pid" ] && kill -0 "$(cat "$work/pid")" 2>/dev/null; then
  exit 0
fi
python3 "$here/server.py" --dir "$work" --cert "$work/server.crt" --key "$work/server.key" > "$work/server.log" 2>&1 &
echo $! > "$work/pid"
for i in $(seq 1 120); do
  grep -q "radio-server ready" "$work/server.log" && exit 0
  kill -0 "$(cat "$work/pid")" 2>/dev/null || { cat "$work/server.log"; exit 1; }
  sleep 1
done
echo "radio-server did not start" >&2
exit 1
