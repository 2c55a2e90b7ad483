#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb and xauth from Debian), builds the solution and runs the tests
# under Mono on a virtual display (-noreset: Xvfb refuses connections while it resets after a client leaves).
# The tests run in the runner's own AppDomain: unloading a separate one sometimes hung Mono after the last test.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth >/dev/null
fi
dotnet build CRMOutlook.slnx -nologo -v q
cd tests/CRMOutlook.Tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a -s -noreset mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  CRMOutlook.Tests.dll -noshadow -appdomains denied -parallel none "$@"
