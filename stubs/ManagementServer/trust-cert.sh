#!/bin/sh
# Stand-in for the management server: makes this machine, and Mono with it, trust the certificate
# made for it (cert/server.crt: self-signed, CN=localhost, SAN DNS:localhost, IP:127.0.0.1).
# Needs root (sudo is used when present; run it as the user who runs the engine, or through sudo); .ci/run calls it before the tests.
set -e
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
$SUDO mkdir -p /usr/local/share/ca-certificates
$SUDO cp cert/server.crt /usr/local/share/ca-certificates/quavetro-management-server.crt
$SUDO update-ca-certificates >/dev/null
# Mono reads its own store: copy the system bundle into it (cert-sync ships with mono-complete).
$SUDO cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
# And into the store of the user who runs the engine (under sudo, the one who called it): with the
# machine store alone, Mono 6.8 can fail every HTTPS call of a process whose first calls start at once.
if [ -n "$SUDO_USER" ] && [ "$(id -u)" = 0 ]; then
  sudo -H -u "$SUDO_USER" cert-sync --quiet --user /etc/ssl/certs/ca-certificates.crt
else
  cert-sync --quiet --user /etc/ssl/certs/ca-certificates.crt
fi
