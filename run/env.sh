# Settings every process of the product needs here; sourced by run/start-bus.sh (and by whatever
# starts the processes: `. run/env.sh`).
#   MONO_REGISTRY_PATH  Mono's file registry for HKEY_LOCAL_MACHINE: the seed in run/registry
#                       (HKLM\Software\Minerex West\PA\Jabber\C2SPort = the bus port, ...).
#   ELVOLIX_BUS_DIR     where the bus server keeps its data, pid file and logs.
#   ELVOLIX_C2S_PORT    the bus port, read from the registry seed (prosody.cfg.lua listens on it).
ELVOLIX_RUN_DIR=$(cd "$(dirname "${BASH_SOURCE:-$0}")" && pwd)
export MONO_REGISTRY_PATH="$ELVOLIX_RUN_DIR/registry"
export ELVOLIX_BUS_DIR="${ELVOLIX_BUS_DIR:-${TMPDIR:-/tmp}/elvolix-bus}"
export ELVOLIX_C2S_PORT=$(sed -n 's/.*name="C2SPort" type="int">\([0-9]*\)<.*/\1/p' \
  "$MONO_REGISTRY_PATH/LocalMachine/software/minerex west/pa/jabber/values.xml")
