#!/bin/bash
# Starts the tray program (010 MellaLor.SysTray.exe): the bus (start-bus.sh: prosody on the port of
# the registry seed), the Mono registry seed (env.sh: MONO_REGISTRY_PATH), then
# `mono MellaLor.SysTray.exe` under Xvfb. The tray joins the room elvolix0 as the uidisplay
# authority; start the agent too (run/start-agent.sh) for it to sign on. Its own bus account is the
# encrypted one in SysTrayPresenter.cs, which the local bus refuses: the tray still starts and shows
# its offline state. It runs until Exit in its menu, or until it is stopped.
#   TRAY_EXE=<path to MellaLor.SysTray.exe>  run that build; otherwise the tray is built first
#   TRAY_ARTIFACTS=<dir>                     where that build goes (default /tmp/art-tray)
#   XVFB_RUN=0                               use the current $DISPLAY instead of xvfb-run -a
set -e
RUN_DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$RUN_DIR/.." && pwd)

"$RUN_DIR/start-bus.sh"
. "$RUN_DIR/env.sh"
export MONO_IOMAP=all

if [ -z "$TRAY_EXE" ]; then
  ART="${TRAY_ARTIFACTS:-/tmp/art-tray}"
  dotnet build "$ROOT/010_MellaLorSysTray/MellaLor.SysTray.csproj" --artifacts-path "$ART" -nologo -v q
  TRAY_EXE="$ART/bin/MellaLor.SysTray/debug/MellaLor.SysTray.exe"
fi

cd "$(dirname "$TRAY_EXE")"
if [ "${XVFB_RUN:-1}" = "0" ]; then
  exec mono "$TRAY_EXE" "$@"
fi
exec xvfb-run -a mono "$TRAY_EXE" "$@"
