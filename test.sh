#!/usr/bin/env bash
# Build and test: starts the site as start.sh does, runs the tests against it, then stops what it started.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
"$ROOT/start.sh"
trap '"$ROOT/start.sh" stop' EXIT
dotnet test "$ROOT/tests/PromotionToLIM.Tests.csproj"
