#!/usr/bin/env bash
# Starts the game server stand-in, then the game from AppStart against it (args go to the example).
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/GameServer -v q -nologo >/dev/null
dotnet build example -v q -nologo >/dev/null
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll 9000 </dev/null & server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
export UNITY_WWW_REWRITE="https://script.google.com/=http://localhost:9000/" # the spreadsheet service: the server stand-in
dotnet example/bin/Debug/net10.0/Example.dll "$@"
