#!/bin/bash
# Runs the stand-in for Outlook's native MAPI store provider (examples/MapiHost) against the running
# agent: creates the MAPI store's ProductLoader (005) as COM does, opens the product, walks the
# store's folders, waits for the calendar folder, reads its contents table and an event, creates an
# appointment with a reminder, changes and deletes it, and prints what comes back, the store's
# notifications and a line per job (exit code 1 when a job failed). The bus, the agent
# (run/start-agent.sh, signed on to the product) and the local web service (stubs/AdcServer) must be
# running; the store joins the bus with the account run/start-bus.sh registers for it.
#   MAPI_HOST_EXE=<path to MapiHost.exe>  run that build; otherwise the host is built first
#   MAPI_HOST_ARTIFACTS=<dir>             where that build goes (default /tmp/art-mapi-host)
# Arguments go to the host: [--product DAV|SLWB|<PaProductFamily>] [--wait seconds] [--sign-on token]
# --sign-on <token>: the host first answers the agent's sign-on request as the tray's uidisplay authority
# does (examples/AgentSignOn.cs), handing it the token for each product it asks for, so an agent that isn't signed on yet
# signs on to the web service (its stand-in takes any token).
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)
. "$RUN_DIR/env.sh"
export MONO_IOMAP=all

if [ -z "$MAPI_HOST_EXE" ]; then
  ART="${MAPI_HOST_ARTIFACTS:-/tmp/art-mapi-host}"
  dotnet build "$ROOT/examples/MapiHost/MapiHost.csproj" --artifacts-path "$ART" -nologo -v q
  MAPI_HOST_EXE="$ART/bin/MapiHost/debug/MapiHost.exe"
fi

# The store logs to Logs/<process>.Mapi.log in the working folder; its error messages are WinForms
# dialogs, hence the X server.
cd "$(dirname "$MAPI_HOST_EXE")"
exec xvfb-run -a mono "$MAPI_HOST_EXE" "$@"
