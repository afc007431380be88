#!/usr/bin/env bash
# Builds the solution and runs every test under Mono; ends with the plain line 'N passed, N failed'.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Garage.sln -nologo -v q || exit 1
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/Garage.Tests/bin/Debug
MONO_IOMAP=all mono "$RUNNER" Garage.Tests.dll -parallel none -noshadow "$@" | tee /tmp/garage-tests.log
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/garage-tests.log | tail -1 |
  { read -r total errors failed skipped && echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
exit $rc
