#!/usr/bin/env bash
# Installs what a new machine lacks, builds every part and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v sshd >/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel libmono-system-windows-forms4.0-cil xvfb xauth openssh-server
fi
export MONO_IOMAP=all
bash .ci/sftp-server.sh
# The tests reference every part: the shared models, the add-in and the stubs are built with them.
dotnet build tests/Garronia.Tests -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
xvfb-run -a mono "$runner" tests/Garronia.Tests/bin/Debug/net48/Garronia.Tests.dll -noshadow -parallel none -xml /tmp/garronia-tests.xml || status=$?
# The plain closing line: N passed, N failed.
total=$(grep -o 'total="[0-9]*"' /tmp/garronia-tests.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' /tmp/garronia-tests.xml | head -1 | tr -dc 0-9)
skipped=$(grep -o 'skipped="[0-9]*"' /tmp/garronia-tests.xml | head -1 | tr -dc 0-9)
echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"
exit $status
