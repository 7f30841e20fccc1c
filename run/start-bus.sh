#!/bin/bash
# Starts the bus server (prosody, run/prosody/prosody.cfg.lua) in the background on 127.0.0.1 at
# the port of the registry seed, unless it runs already, waits for the port, and registers the
# accounts whose credentials the code passes to the channel (ConfigurationSource.Decrypt hands
# them back as given):
#   011 Agent.cs            AGENT_USER_PLACEHOLDER / AGENT_PASSWORD_PLACEHOLDER
#   005 ContentManager.cs   READ_TOKEN_PLACEHOLDER / WRITE_TOKEN_PLACEHOLDER
#   001 Context.cs          EXPLORER_USER_PLACEHOLDER / EXPLORER_PASSWORD_PLACEHOLDER
# Use: . run/env.sh (for the processes) ; run/start-bus.sh
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
. "$RUN_DIR/env.sh"
CFG="$RUN_DIR/prosody/prosody.cfg.lua"

if [ -z "$ELVOLIX_C2S_PORT" ]; then
  echo "start-bus: no C2SPort in the registry seed under $MONO_REGISTRY_PATH" >&2
  exit 1
fi

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$ELVOLIX_C2S_PORT") 2>/dev/null; }

mkdir -p "$ELVOLIX_BUS_DIR/data"

register() { prosodyctl --config "$CFG" register "$1" localhost "$2" >/dev/null; }
register AGENT_USER_PLACEHOLDER AGENT_PASSWORD_PLACEHOLDER
register READ_TOKEN_PLACEHOLDER WRITE_TOKEN_PLACEHOLDER
register EXPLORER_USER_PLACEHOLDER EXPLORER_PASSWORD_PLACEHOLDER
register OUTLOOK_USER_PLACEHOLDER OUTLOOK_PASSWORD_PLACEHOLDER

if port_open; then
  echo "start-bus: bus already listening on 127.0.0.1:$ELVOLIX_C2S_PORT"
  exit 0
fi

prosody --config "$CFG" -D

for i in $(seq 1 100); do
  if port_open; then
    echo "start-bus: bus listening on 127.0.0.1:$ELVOLIX_C2S_PORT (logs in $ELVOLIX_BUS_DIR)"
    exit 0
  fi
  sleep 0.2
done
echo "start-bus: prosody did not open 127.0.0.1:$ELVOLIX_C2S_PORT; see $ELVOLIX_BUS_DIR/prosody.err" >&2
exit 1
