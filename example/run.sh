#!/usr/bin/env bash
# example/run.sh <node name> "<PIN=LEVEL ...>" [LABEL=VALUE ...]
# Makes a socat pseudo-terminal pair, starts the board stand-in on one end with those levels, runs the
# example (the host's part) on the other, then ends both.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dir=$(mktemp -d)
node=$1 levels=$2
shift 2
dotnet build -v q --nologo "$root/stubs/ArduinoBoard" >/dev/null
dotnet build -v q --nologo "$root/example" >/dev/null
socat pty,raw,echo=0,link="$dir/ttyNode" pty,raw,echo=0,link="$dir/ttyBoard" &
socat_pid=$!
for _ in $(seq 100); do [ -e "$dir/ttyNode" ] && [ -e "$dir/ttyBoard" ] && break; sleep 0.05; done
# shellcheck disable=SC2086
dotnet run --no-build --project "$root/stubs/ArduinoBoard" -- "$dir/ttyBoard" $levels &
board_pid=$!
status=0
dotnet run --no-build --project "$root/example" -- "$node" "$dir/ttyNode" "$@" || status=$?
kill "$board_pid" "$socat_pid"
wait 2>/dev/null || true
rm -rf "$dir"
exit $status
