#!/usr/bin/env bash
# Builds, starts the loyalty web service stand-in unless one already listens on its port, runs the
# example on OPERATION and REQUEST.json, and stops the stand-in after when it started it.
set -euo pipefail
[ $# -eq 2 ] || { echo "usage: ./run.sh OPERATION REQUEST.json" >&2; exit 2; }
request=$(realpath "$2")
cd "$(dirname "$0")"
dotnet build PriraVik.slnx -v quiet -nologo >&2
listening() { (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null; }
if ! listening; then
  mono stubs/LoyaltyService/bin/Debug/net48/LoyaltyService.exe >&2 &
  stub=$!
  trap 'kill $stub' EXIT
  for _ in $(seq 50); do listening && break; sleep 0.2; done
fi
mono example/bin/Debug/net48/Example.exe "$1" "$request"
