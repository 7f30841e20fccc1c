#!/bin/bash
# Runs the stand-in Explorer (examples/ExplorerHost) against the running agent: registers the Explorer
# integration (001-004) in a copy of the Mono registry seed (the registration keys stay out of
# run/registry), opens the product's root and runs the Explorer jobs, printing what comes back and a
# line per job. The bus, the agent (run/start-agent.sh) and the local web service (stubs/AdcServer)
# must be running and the agent signed on (--sign-on <token> makes the host answer the agent's sign-on
# request as the tray does); the seed must list the product (...\PA\InstalledProducts).
# The web service stand-in starts empty: before the host runs, its account for the sign-on token (any
# unknown token is the default firm's) gets a client folder, a matter folder and a file to open
# (Sample Client/Sample Matter/Welcome.txt, run/seed-adc.sh), so the host finds a folder that takes files.
#   EXPLORER_HOST_EXE=<path to ExplorerHost.exe>  run that build; otherwise the host is built first
#   EXPLORER_HOST_ARTIFACTS=<dir>                  where that build goes (default /tmp/art-explorer-host)
# Arguments go to the host: [--product DAV|WB] [--folder "Client/Matter"] [--wait seconds] [--sign-on token]
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)
. "$RUN_DIR/env.sh"

if [ -z "$(ls -A "$MONO_REGISTRY_PATH/LocalMachine/software/minerex west/pa/installedproducts" 2>/dev/null)" ]; then
  echo "start-explorer-host: the registry seed $MONO_REGISTRY_PATH lists no installed product" >&2
  exit 1
fi

TOKEN=$(echo " $* " | sed -n 's/.* --sign-on \([^ ]*\) .*/\1/p')
"$RUN_DIR/seed-adc.sh" "$MONO_REGISTRY_PATH" "${TOKEN:-explorer-host}" "Sample Client/Sample Matter/Welcome.txt" \
  'A file of the web service stand-in to open.'

REGISTRY=$(mktemp -d "${TMPDIR:-/tmp}/explorer-host-registry.XXXXXX")
cp -r "$MONO_REGISTRY_PATH/." "$REGISTRY/"
export MONO_REGISTRY_PATH="$REGISTRY"
export MONO_IOMAP=all

if [ -z "$EXPLORER_HOST_EXE" ]; then
  ART="${EXPLORER_HOST_ARTIFACTS:-/tmp/art-explorer-host}"
  dotnet build "$ROOT/examples/ExplorerHost/ExplorerHost.csproj" --artifacts-path "$ART" -nologo -v q
  EXPLORER_HOST_EXE="$ART/bin/ExplorerHost/debug/ExplorerHost.exe"
fi

cd "$(dirname "$EXPLORER_HOST_EXE")"
exec xvfb-run -a mono "$EXPLORER_HOST_EXE" "$@"
