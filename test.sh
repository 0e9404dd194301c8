#!/usr/bin/env bash
# Builds and starts the service (start.sh), runs the tests against it, then stops it (stop.sh).
set -euo pipefail
cd "$(dirname "$0")"
trap ./stop.sh EXIT
./start.sh
dotnet test tests -nologo
