#!/usr/bin/env bash
# Builds everything and runs the tests under Mono; the last line is "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -c Release -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
[ ! -f host/Host.csproj ] || dotnet build host/Host.csproj -c Release -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=tests/bin/Release/net48
log=$(mktemp)
mono "$runner" "$out/Tests.dll" -noshadow -parallel none "$@" | tee "$log"
rc=${PIPESTATUS[0]}
total=$(grep -aoE 'Total: [0-9]+' "$log" | tail -1 | grep -aoE '[0-9]+')
failed=$(grep -aoE 'Failed: [0-9]+' "$log" | tail -1 | grep -aoE '[0-9]+')
skipped=$(grep -aoE 'Skipped: [0-9]+' "$log" | tail -1 | grep -aoE '[0-9]+')
[ -n "$total" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
