#!/usr/bin/env bash
# Starts the video site stand-in (site.py) in the background: makes a local CA and the site's
# certificate once, has mono trust the CA, points the site's names at this machine in /etc/hosts,
# and waits until both ports answer.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=${SITE_DATA:-$here/data}
as_root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }
mkdir -p "$data"
if [ ! -f "$data/site.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Video site stand-in CA $(date +%s%N)" \
    -keyout "$data/ca.key" -out "$data/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=videohost.example" \
    -keyout "$data/site.key" -out "$data/site.csr" 2>/dev/null
  echo "subjectAltName=DNS:videohost.example,DNS:alpha.videohost.example" > "$data/site.ext"
  openssl x509 -req -days 3650 -in "$data/site.csr" -CA "$data/ca.crt" -CAkey "$data/ca.key" \
    -CAcreateserial -extfile "$data/site.ext" -out "$data/site.crt" 2>/dev/null
fi
cert-sync --quiet --user "$data/ca.crt"
grep -q "clipvault.example" /etc/hosts ||
  echo "127.0.0.1 videohost.example alpha.videohost.example clipvault.example" | as_root tee -a /etc/hosts >/dev/null
as_root pkill -f "[s]tubs/site/site.py" || true  # one site at a time: it holds ports 80 and 443
as_root env SITE_DATA="$data" nohup python3 "$here/site.py" >"$data/site.log" 2>&1 &
for i in $(seq 50); do
  curl -s -o /dev/null --cacert "$data/ca.crt" https://videohost.example/ &&
    curl -s -o /dev/null http://clipvault.example/accounts/newaccount && exit 0
  sleep 0.2
done
echo "site stand-in did not start; see $data/site.log" >&2
exit 1
