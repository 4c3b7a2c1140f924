#!/usr/bin/env bash
# Builds the solution and runs all its tests, after installing what this machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

# Talritix.NSettings is built for net48; its tests and example run under Mono.
if ! command -v mono >/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete
fi

# Azurite, the blob storage emulator that the upload tests start, comes from stubs/package.json.
if [ ! -x stubs/node_modules/.bin/azurite-blob ]; then
  npm ci --prefix stubs --no-audit --no-fund
fi

dotnet test Talritix.sln
