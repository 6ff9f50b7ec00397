#!/usr/bin/env bash
# Starts the exhibition server stand-in (stubs/Server) with its sample data, then the program, which reads
# its commands from standard input; the server is stopped when the program ends.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Server/Server.csproj -nologo -v q >/dev/null
dotnet build example/Example.csproj -nologo -v q >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll stubs/Server/data http://localhost:3000/ 1883 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/3000) 2>/dev/null; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll
