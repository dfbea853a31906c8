#!/usr/bin/env bash
# The test command: builds every project of Enterprise.sln and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test Enterprise.sln
