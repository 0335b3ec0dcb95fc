#!/usr/bin/env bash
# Builds, starts the server stand-in, runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build doyoulove.slnx -nologo -v q
source stubs/Server/up.sh
dotnet test doyoulove.slnx --no-build
