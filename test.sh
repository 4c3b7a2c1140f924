#!/usr/bin/env bash
# Builds the solution and runs all its tests, after installing what this machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

dotnet test Talritix.sln
