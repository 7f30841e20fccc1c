#!/bin/bash
# Starts the agent (011 CyvaVio.Desktop.Agent.exe): the bus (start-bus.sh: prosody on the port of the
# registry seed, with the agent's account), the stand-in of the web service (start-adc.sh: stubs/AdcServer
# on 127.0.0.1 at the seed's ADCURL, data in a temp folder), a copy of the Mono registry seed (env.sh:
# run/registry, which lists the installed product ORION and its ADCURL/ADCVERSION) with the contacts
# product FIRMCENTRAL added (add-contacts-product.sh), then
# `mono CyvaVio.Desktop.Agent.exe` under Xvfb (its hidden WinForms message loop needs a display).
# The agent joins the room elvolix0 and advertises its namespaces; it signs on to the web service when
# a uidisplay authority (the tray) answers its sign-on request, and until then retries every 4 s.
# It runs until it is stopped. Its log is Logs/CyvaVio.Desktop.Agent.log next to the exe.
#   AGENT_EXE=<path to CyvaVio.Desktop.Agent.exe>  run that build; otherwise 011_CyvaVio/bin/Debug/net48/
#                                                  (the output of `dotnet build MellaLor.sln`), built first
#                                                  when missing
#   AGENT_ARTIFACTS=<dir>                          build the agent there (--artifacts-path) and run that
#   XVFB_RUN=0                                     use the current $DISPLAY instead of xvfb-run -a
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)

"$RUN_DIR/start-bus.sh"
"$RUN_DIR/start-adc.sh"
. "$RUN_DIR/env.sh"
export MONO_IOMAP=all

# The agent runs on a copy of the seed with the contacts product of the Outlook add-in added.
REGISTRY=$(mktemp -d "${TMPDIR:-/tmp}/agent-registry.XXXXXX")
cp -r "$MONO_REGISTRY_PATH/." "$REGISTRY/"
"$RUN_DIR/add-contacts-product.sh" "$REGISTRY"
export MONO_REGISTRY_PATH="$REGISTRY"

if [ -z "$AGENT_EXE" ]; then
  if [ -n "$AGENT_ARTIFACTS" ]; then
    dotnet build "$ROOT/011_CyvaVio/CyvaVio.Desktop.Agent.csproj" --artifacts-path "$AGENT_ARTIFACTS" -nologo -v q
    AGENT_EXE="$AGENT_ARTIFACTS/bin/CyvaVio.Desktop.Agent/debug/CyvaVio.Desktop.Agent.exe"
  else
    AGENT_EXE="$ROOT/011_CyvaVio/bin/Debug/net48/CyvaVio.Desktop.Agent.exe"
    [ -f "$AGENT_EXE" ] || dotnet build "$ROOT/011_CyvaVio/CyvaVio.Desktop.Agent.csproj" -nologo -v q
  fi
fi

cd "$(dirname "$AGENT_EXE")"
if [ "${XVFB_RUN:-1}" = "0" ]; then
  exec mono "$AGENT_EXE" "$@"
fi
exec xvfb-run -a mono "$AGENT_EXE" "$@"
