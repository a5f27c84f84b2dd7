#!/usr/bin/env bash
# Builds everything and runs all tests: loads the database, starts both sites, runs xunit under Mono.
# Usage: bash test.sh      (prints the runner's totals; exits non-zero on a failure)
set -e
cd "$(dirname "$0")"
bash db/setup.sh >/dev/null
dotnet build Exhibition.sln -nologo -v q
bash site.sh AlleVio
bash site.sh AlsaVik
set +e
mono --debug "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/ExhibitionTests/bin/Debug/net48/ExhibitionTests.dll -parallel none "$@"
rc=$?
bash site.sh stop AlleVio >/dev/null
bash site.sh stop AlsaVik >/dev/null
exit $rc
