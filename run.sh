#!/usr/bin/env bash
# Starts the game: builds it, runs the server stand-in on this machine and the host against it.
# Arguments go to the host: [--level NAME] [commands-file]. Commands are read from standard input otherwise.
set -e
cd "$(dirname "$0")"
export RT_PORT="${RT_PORT:-8443}"
export RT_SERVER="${RT_SERVER:-http://127.0.0.1:$RT_PORT}"
dotnet build -v q -nologo host/Host.csproj >/dev/null
dotnet build -v q -nologo stubs/Server/Server.csproj >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$RT_PORT) 2>/dev/null && break; sleep 0.1; done
dotnet host/bin/Debug/net10.0/Host.dll "$@"
