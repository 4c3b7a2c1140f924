#!/usr/bin/env bash
# Builds the solution and runs all its tests, after installing what this machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

# Talritix.NSettings is built for net48; its tests and example run under Mono.
if ! command -v mono >/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete
fi

dotnet test Talritix.sln
