#!/usr/bin/env bash
# Builds the module, the host stand-in, the example and the tests, runs the tests under Mono and Xvfb,
# and ends with a plain "N passed, M failed" line.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -c Release -nologo -v q || exit 1
dotnet build tests/Simulation.Tests.csproj -c Release -nologo -v q || exit 1
out=$(mktemp)
MONO_IOMAP=all xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Release/net48/Simulation.Tests.dll -noshadow -parallel none 2>&1 | tee "$out"
line=$(grep -E 'Total: [0-9]+' "$out" | tail -1)
rm -f "$out"
[ -n "$line" ] || { echo "0 passed, 1 failed"; exit 1; }
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
