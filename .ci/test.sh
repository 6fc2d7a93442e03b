#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with a virtual X display.
# Prints a closing line "N passed, N failed" and exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build RalvaBex.sln -c Debug -nologo -v q
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)"
out="$(mktemp)"
set +e
MONO_IOMAP=all timeout 2400 xvfb-run -a mono "$runner" tests/RalvaBex.Tests/bin/Debug/RalvaBex.Tests.dll -noshadow -noappdomain -parallel none 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oE 'Total: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$(grep -oE 'Failed: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+' || echo 0)
errors=$(grep -oE 'Errors: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+' || echo 0)
skipped=$(grep -oE 'Skipped: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$((failed + errors))
passed=$((total - failed - skipped))
echo "$passed passed, $failed failed"
if [ "$rc" -ne 0 ] || [ "$failed" -ne 0 ] || [ "$total" -eq 0 ]; then exit 1; fi
