#!/usr/bin/env bash
# Starts the game: builds, starts the server stand-in, runs the player on typed commands.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build doyoulove.slnx -nologo -v q >&2
source stubs/Server/up.sh
dotnet player/bin/Debug/net10.0/Player.dll src/Assets "$@"
