#!/usr/bin/env bash
# Makes the RadioService stand-in's self-signed certificate for localhost (once) and trusts it
# machine-wide. The service loads localhost.crt and localhost.key from the folder below.
set -euo pipefail
dir=/etc/ixmezo-radio
crt="$dir/localhost.crt"
key="$dir/localhost.key"
mkdir -p "$dir"
if [ ! -s "$crt" ] || [ ! -s "$key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost" -addext "extendedKeyUsage=serverAuth" \
    -keyout "$key" -out "$crt" 2>/dev/null
fi
if ! cmp -s "$crt" /usr/local/share/ca-certificates/ixmezo-radio-localhost.crt; then
  cp "$crt" /usr/local/share/ca-certificates/ixmezo-radio-localhost.crt
  update-ca-certificates >/dev/null
fi
