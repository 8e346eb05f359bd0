#!/usr/bin/env bash
# Starts the server stand-in (127.0.0.1:8642, seeded from stubs/PCubedServer/seed.json, its state kept in
# server-state.json in the Player's data folder) and the Player against it; the lines you type go to the
# Player. Ends both when the Player ends.
set -e
cd "$(dirname "$0")"
dotnet build Game.sln -v q -nologo > /dev/null
data=player-data; for a in "$@"; do [ "$prev" = --data ] && data=$a; prev=$a; done
mkdir -p "$data"
trap 'kill 0' EXIT
dotnet stubs/PCubedServer/bin/Debug/net10.0/PCubedServer.dll --port 8642 --seed stubs/PCubedServer/seed.json --state "$data/server-state.json" < <(tail -f /dev/null) > /dev/null &
sleep 1
dotnet examples/Player/bin/Debug/net10.0/GamePlayer.dll --server http://127.0.0.1:8642 "$@"
