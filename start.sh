#!/bin/bash
# Starts PingMonitor here on the checks list file given as $1: builds it, gives it a virtual
# display (Xvfb :99, unless DISPLAY is set) with a tray (trayer), and puts the stand-ins of
# stubs/bin on PATH. WMI hosts are read from examples/wmi unless PINGMONITOR_WMI_ROOT says otherwise.
set -e
cd "$(dirname "$0")"
list=$(realpath "${1:-examples/PingMonitor.json}")
dotnet build -v q PingMonitor.slnx >/dev/null
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
    sleep 1
fi
pgrep -x trayer >/dev/null || { trayer --edge top --align right --widthtype request --height 24 & sleep 1; }
export PATH="$PWD/stubs/bin:$PATH" MONO_IOMAP=all PINGMONITOR_WMI_ROOT="${PINGMONITOR_WMI_ROOT:-$PWD/examples/wmi}"
exec mono PingMonitor/bin/Debug/net48/PingMonitor.exe "$list"
