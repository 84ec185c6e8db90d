#!/usr/bin/env bash
# Starts the stand-in portal server and the app on the stand-in phone, with the settings pointing
# at this machine. Commands for the device console come from standard input.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${BELBENEX_PORT:-5080}
dotnet build -v q -nologo stubs/PortalServer/PortalServer.csproj >/dev/null
dotnet build -v q -nologo example/example.csproj >/dev/null
export LANG="${LANG:-en_US.UTF-8}"
export BELBENEX_PORTAL_URL="http://127.0.0.1:$port/"
export BELBENEX_DEVICE_URL="${BELBENEX_PORTAL_URL}device/"
export BELBENEX_WIFI_NETWORKS="${BELBENEX_WIFI_NETWORKS:-Home:WPA2:secret123;Cafe:Open::5180:-65;ixveria_9312349:Open::2412:-40}"
dotnet stubs/PortalServer/bin/Debug/net10.0/PortalServer.dll "http://127.0.0.1:$port" &
server=$!
trap 'kill $server' EXIT
sleep 2
dotnet example/bin/Debug/net10.0/example.dll
