#!/usr/bin/env bash
# Builds, starts the API stub (stubs/ApiStub) on https://127.0.0.1:5443, then runs the desktop program
# against it on the current DISPLAY, and stops the stub when the program exits. A stub that already
# listens on that port is used instead and left running.
# Arguments go to the stub, e.g. ./start.sh --unverified-emails
# The stored session lives in .run/data; URLs the program opens are logged to .run/opened-urls.log.
set -euo pipefail
cd "$(dirname "$0")"
port=5443
run_dir="$PWD/.run"
desktop=src/JalbeRel.Desktop/bin/Debug/net10.0-desktop
mkdir -p "$run_dir"

dotnet build stubs/ApiStub/ApiStub.csproj -nologo -v q
dotnet build src/JalbeRel.Desktop/JalbeRel.Desktop.csproj -nologo -v q

stub_running() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if ! stub_running; then
    dotnet stubs/ApiStub/bin/Debug/net10.0/ApiStub.dll --port "$port" "$@" > "$run_dir/stub.log" 2>&1 &
    stub=$!
    trap 'kill "$stub" 2>/dev/null || true' EXIT
    until stub_running; do
        kill -0 "$stub" 2>/dev/null || { cat "$run_dir/stub.log"; exit 1; }
        sleep 0.5
    done
fi

cp stubs/appsettings.json "$desktop/"
PATH="$PWD/stubs:$PATH" XDG_DATA_HOME="$run_dir/data" JALBEREL_URL_LOG="$run_dir/opened-urls.log" \
    "$desktop/JalbeRel.Desktop"
