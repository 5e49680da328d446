#!/usr/bin/env bash
# Build and test: starts the site as start.sh does, runs the tests against it, then stops what it started.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
trap '"$ROOT/start.sh" stop' EXIT
"$ROOT/start.sh"
dotnet test "$ROOT/tests/PromotionToLIM.Tests.csproj"
