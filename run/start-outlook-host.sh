#!/bin/bash
# Runs the stand-in Outlook (examples/OutlookHost) with the Outlook add-in (007 and its ThisAddIn) against
# the running agent: loads the add-in, waits for it to be connected, shows the product's store and a
# matter, drops a mail in (uploaded), selects a mail of the service (downloaded), adds and changes a
# contact (sent), forwards the filed mail (sent without the product's properties), printing each step.
# The bus and the agent (run/start-agent.sh, signed on, with the local web service behind it) must be
# running; the host exits 1 when the add-in is not connected within --wait seconds. The host works on a
# copy of the Mono registry seed; when the seed lists no installed product it adds one to the copy.
#   OUTLOOK_HOST_EXE=<path to OutlookHost.exe>  run that build; otherwise the host is built first
#   OUTLOOK_HOST_ARTIFACTS=<dir>                 where that build goes (default /tmp/art-outlook-host)
# Arguments go to the host: [--product "Contoso Legal Firm Central"] [--family SLWB] [--wait seconds]
#   [--sign-on <token>]: the host answers the agent's sign-on request with the token, as the tray's
#   uidisplay authority does (examples/AgentSignOn.cs), so the agent signs on without the tray; the local web
#   service accepts any token (unknown ones sign on to its default firm).
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)
"$RUN_DIR/start-bus.sh" >&2
. "$RUN_DIR/env.sh"

REGISTRY=$(mktemp -d "${TMPDIR:-/tmp}/outlook-host-registry.XXXXXX")
cp -r "$MONO_REGISTRY_PATH/." "$REGISTRY/"
export MONO_REGISTRY_PATH="$REGISTRY"
export MONO_IOMAP=all

if [ -z "$OUTLOOK_HOST_EXE" ]; then
  ART="${OUTLOOK_HOST_ARTIFACTS:-/tmp/art-outlook-host}"
  dotnet build "$ROOT/examples/OutlookHost/OutlookHost.csproj" --artifacts-path "$ART" -nologo -v q
  OUTLOOK_HOST_EXE="$ART/bin/OutlookHost/debug/OutlookHost.exe"
fi

cd "$(dirname "$OUTLOOK_HOST_EXE")"
exec mono "$OUTLOOK_HOST_EXE" "$@"
