#!/bin/sh
# Runs the tests on a build (bin/): starts the radio-server stand-in (root: it maps the
# services' host names in /etc/hosts and trusts its certificate) and an X server for the
# recorder's tray icon, then runs xunit under Mono. %LOCALAPPDATA% and %TEMP% point at fresh
# folders, so the tests' library.db and temporary files are their own.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
sh "$root/stubs/radio-server/start.sh" /tmp/radio-server

export MONO_IOMAP=all
XDG_DATA_HOME=$(mktemp -d) TMPDIR=$(mktemp -d)
export XDG_DATA_HOME TMPDIR
exec 3>"$TMPDIR/display"
Xvfb -displayfd 3 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb 2>/dev/null' EXIT
for i in $(seq 1 50); do [ -s "$TMPDIR/display" ] && break; sleep 0.1; done
DISPLAY=:$(cat "$TMPDIR/display")
export DISPLAY

runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)
mono "$runner/xunit.console.exe" "$root/bin/CyviMex.Tests.dll" -parallel none -noshadow "$@"
