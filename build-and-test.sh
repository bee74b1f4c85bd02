#!/usr/bin/env bash
# Builds every project and runs all tests. The tests need a display (Xvfb), the device stand-ins
# (stubs/device, with the LD_PRELOAD library that lets Mono open their pseudo-terminals) and the
# update server stand-in (stubs/update-server); this script starts them for the run and stops them after.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
started_xvfb=
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
  started_xvfb=$!
  export DISPLAY=:99
fi
stubs/device/start || exit 1
python3 -m http.server 8431 --bind 127.0.0.1 --directory stubs/update-server >/dev/null 2>&1 &
update_server=$!
cleanup() {
  kill "$update_server" 2>/dev/null
  stubs/device/stop
  [ -n "$started_xvfb" ] && kill "$started_xvfb" 2>/dev/null
}
trap cleanup EXIT
dotnet build Perseus.slnx || exit 1
log=$(mktemp)
LD_PRELOAD="$PWD/stubs/device/ptyfix.so" dotnet test Perseus.slnx --no-build -m:1 | tee "$log"
status=${PIPESTATUS[0]}
# One closing line for all test projects.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\2 \1 \3/p' "$log" |
  awk '{p+=$1; f+=$2; s+=$3} END {printf "%d passed, %d failed, %d skipped\n", p, f, s}'
rm -f "$log"
exit "$status"
