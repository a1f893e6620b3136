#!/usr/bin/env bash
# Stand-in for the update server (updates.example): serves cdn/app/settings.json and cdn/app/update.exe
# over HTTPS on 127.0.0.1:443. Run as root; safe to run again. Usage: update-server.sh [version]
# (default 1.1; another version stands in for a newer release). It also points updates.example and
# radio.example at 127.0.0.1 in /etc/hosts.
set -e
version=${1:-1.1}
here=$(cd "$(dirname "$0")" && pwd)
www=$here/www/cdn/app
cert=$here/.cert
mkdir -p "$www" "$cert"

grep -q 'updates.example radio.example' /etc/hosts || echo '127.0.0.1 updates.example radio.example' >> /etc/hosts

[ -f "$cert/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=updates.example \
  -addext subjectAltName=DNS:updates.example -keyout "$cert/key.pem" -out "$cert/cert.pem" 2>/dev/null
# Mono keeps one trusted certificate per subject: an older one for updates.example must go first.
rm -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -subject_hash -noout -in "$cert/cert.pem").0"
cert-sync --user "$cert/cert.pem" >/dev/null

[ -f "$www/update.exe" ] || mcs -out:"$www/update.exe" "$here/updater/Updater.cs" >/dev/null
hash=$(md5sum "$www/update.exe" | cut -d' ' -f1)
echo "{\"update.exe\": \"$hash\", \"SettingsLauncher\": {\"Version\": \"$version\"}}" > "$www/settings.json"

if ! pgrep -f "s_server -accept 127.0.0.1:443 -cert $cert/cert.pem" >/dev/null; then
  pkill -f 's_server -accept 127.0.0.1:443' && while (echo > /dev/tcp/127.0.0.1/443) 2>/dev/null; do sleep 0.1; done
  cd "$here/www"
  nohup openssl s_server -accept 127.0.0.1:443 -cert "$cert/cert.pem" -key "$cert/key.pem" -WWW -quiet >/dev/null 2>&1 &
  for i in $(seq 50); do
    (echo > /dev/tcp/127.0.0.1/443) 2>/dev/null && break
    sleep 0.1
  done
fi
