#!/bin/bash
# Runs the stand-in Outlook (examples/OutlookHost) with the Outlook add-in (007 and its ThisAddIn) against
# the running agent: loads the add-in, waits for it to be connected, shows the product's store and its
# matters, selects a mail of the service (downloaded), drops a mail in (uploaded), forwards it (sent
# without the product's properties), moves it to the other matter and deletes it, adds, changes and
# deletes a public and a private contact, printing each step and a line per job (exit 1 when one failed).
# The bus and the agent (run/start-agent.sh, signed on, with the local web service behind it) must be
# running. First the script puts the example's input on the web service (run/seed-adc.sh; the account of the --sign-on
# token, else of the default firm): client Acme with the matters Lease (holding the mail Welcome.msg)
# and Purchase. The host works on a copy of the Mono registry seed, to which the script adds the product
# FIRMCENTRAL (add-contacts-product.sh), as run/start-agent.sh does for the agent: the agent's ORION
# leaves the contacts collection out, so the contacts go to the product the agent serves contacts of.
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

"$RUN_DIR/add-contacts-product.sh" "$REGISTRY"

TOKEN=outlook-host
for ((i = 1; i < $#; i++)); do [ "${!i}" = "--sign-on" ] && j=$((i + 1)) && TOKEN=${!j}; done
"$RUN_DIR/seed-adc.sh" "$REGISTRY" "$TOKEN" "Acme/Lease/Welcome.msg" \
  $'Subject: Welcome\r\nFrom: The Firm\r\nTo: me\r\n\r\nWelcome, this is your matter Lease.' Acme/Purchase || true

if [ -z "$OUTLOOK_HOST_EXE" ]; then
  ART="${OUTLOOK_HOST_ARTIFACTS:-/tmp/art-outlook-host}"
  dotnet build "$ROOT/examples/OutlookHost/OutlookHost.csproj" --artifacts-path "$ART" -nologo -v q
  OUTLOOK_HOST_EXE="$ART/bin/OutlookHost/debug/OutlookHost.exe"
fi

cd "$(dirname "$OUTLOOK_HOST_EXE")"
exec mono "$OUTLOOK_HOST_EXE" "$@"
