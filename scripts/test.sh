#!/usr/bin/env bash
# Builds and starts everything (scripts/start.sh), runs the tests, then ends what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
trap '"$root/scripts/stop.sh"' EXIT
"$root/scripts/start.sh"
cd "$root/tests"
dotnet test -nologo "$@"
