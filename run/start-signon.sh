#!/bin/bash
# Starts the sign-on stand-in (stubs/OnePassServer: a plain stand-in for a sign-in service) on
# 127.0.0.1 at the port of the OnePass hosts in the Mono registry seed
# (HKLM\Software\Minerex West\PA\OnePass\QA and \PROD: ServicesURL, SignonURL, UIURL), where 012
# CyvaVio.DesktopCosi sends its calls and opens its login and registration pages. It starts empty:
# give it accounts and API keys with --seed <file> (JSON, see stubs/OnePassServer/src/Program.cs)
# or POST them to /stub/seed. It runs until it is stopped.
#   SIGNON_EXE=<path to OnePassServer.exe>  run that build; otherwise it is built first
#   SIGNON_ARTIFACTS=<dir>                  where that build goes (default /tmp/art-signon-server)
# Arguments go to the stand-in after the port: [--seed <file>]
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)
. "$RUN_DIR/env.sh"

PORT=$(sed -n 's/.*name="ServicesURL" type="string">http:\/\/127\.0\.0\.1:\([0-9]*\).*/\1/p' \
  "$MONO_REGISTRY_PATH/LocalMachine/software/minerex west/pa/onepass/qa/values.xml")
if [ -z "$PORT" ]; then
  echo "start-signon: no OnePass ServicesURL on 127.0.0.1 in the registry seed under $MONO_REGISTRY_PATH" >&2
  exit 1
fi

if [ -z "$SIGNON_EXE" ]; then
  ART="${SIGNON_ARTIFACTS:-/tmp/art-signon-server}"
  dotnet build "$ROOT/stubs/OnePassServer/OnePassServer.csproj" --artifacts-path "$ART" -nologo -v q
  SIGNON_EXE="$ART/bin/OnePassServer/debug/OnePassServer.exe"
fi

exec mono "$SIGNON_EXE" "$PORT" "$@"
