#!/usr/bin/env bash
# Builds everything, starts the site with the FENMERO stand-in (start.sh) on test ports and runs
# all tests against it; stops the services afterwards.
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
export WEB_PORT=${WEB_PORT:-8480} FCGI_PORT=${FCGI_PORT:-9480}
export RUN_DIR=${RUN_DIR:-$(mktemp -d /tmp/quararix-test.XXXXXX)}
# Build all first: a rebuild of the site under the running server would restart its domain.
dotnet build "$top/tests/QUARARIX.Tests/QUARARIX.Tests.csproj" -nologo -v q
dotnet build "$top/stubs/FenmeroServer/FenmeroServer.csproj" -nologo -v q
NO_BUILD=1 "$top/start.sh" >"$RUN_DIR.start" 2>&1 &
start_pid=$!
trap 'kill $start_pid 2>/dev/null; wait $start_pid 2>/dev/null || true' EXIT
for _ in $(seq 1 300); do
  grep -q "runs at" "$RUN_DIR.start" 2>/dev/null && break
  kill -0 $start_pid 2>/dev/null || { cat "$RUN_DIR.start"; exit 1; }
  sleep 1
done
export QUARARIX_URL="http://127.0.0.1:$WEB_PORT/" QUARARIX_SITE="$top/src/QUARARIX"
dotnet test "$top/tests/QUARARIX.Tests/QUARARIX.Tests.csproj" -nologo --no-build
