#!/bin/bash
# Starts the stand-in of the product's web service (stubs/AdcServer) in the background on 127.0.0.1 at
# the port of the ADCURL in the registry seed (run/registry: ...\PA\InstalledProducts\<id>\ProductURLs\PROD,
# http://127.0.0.1:8181), unless something listens there already, and waits for the port.
#   ADC_SERVER_EXE=<path to AdcServer.exe>  run that build; otherwise stubs/AdcServer/bin/Debug/net48/AdcServer.exe
#                                          (the output of `dotnet build MellaLor.sln`), built first when missing
#   ADC_DIR=<dir>                          its data (files, contacts, events, timers), pid file and log
#                                          (default ${TMPDIR:-/tmp}/elvolix-adc)
#   ADC_FIRM=<name>                        the firm unknown sign-on tokens are accounts of (default "Local Firm")
# Stop it with `kill $(cat ${TMPDIR:-/tmp}/elvolix-adc/adcserver.pid)`.
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)
. "$RUN_DIR/env.sh"

URLS=$(ls "$MONO_REGISTRY_PATH/LocalMachine/software/minerex west/pa/installedproducts/"*/producturls/prod/values.xml 2>/dev/null | head -1)
ADC_PORT=$(sed -n 's/.*name="ADCURL" type="string">http:\/\/127\.0\.0\.1:\([0-9]*\).*/\1/p' "$URLS" 2>/dev/null)
if [ -z "$ADC_PORT" ]; then
  echo "start-adc: no ADCURL http://127.0.0.1:<port> of an installed product in the registry seed under $MONO_REGISTRY_PATH" >&2
  exit 1
fi

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$ADC_PORT") 2>/dev/null; }

if port_open; then
  echo "start-adc: web service already listening on 127.0.0.1:$ADC_PORT"
  exit 0
fi

if [ -z "$ADC_SERVER_EXE" ]; then
  ADC_SERVER_EXE="$ROOT/stubs/AdcServer/bin/Debug/net48/AdcServer.exe"
  [ -f "$ADC_SERVER_EXE" ] || dotnet build "$ROOT/stubs/AdcServer/AdcServer.csproj" -nologo -v q
fi

ADC_DIR="${ADC_DIR:-${TMPDIR:-/tmp}/elvolix-adc}"
mkdir -p "$ADC_DIR/data"
nohup mono "$ADC_SERVER_EXE" "$ADC_PORT" --data "$ADC_DIR/data" --firm "${ADC_FIRM:-Local Firm}" \
  >"$ADC_DIR/adcserver.log" 2>&1 </dev/null &
echo $! >"$ADC_DIR/adcserver.pid"

for i in $(seq 1 100); do
  if port_open; then
    echo "start-adc: web service listening on 127.0.0.1:$ADC_PORT (data and log in $ADC_DIR)"
    exit 0
  fi
  sleep 0.2
done
echo "start-adc: AdcServer did not open 127.0.0.1:$ADC_PORT; see $ADC_DIR/adcserver.log" >&2
exit 1
