#!/usr/bin/env bash
# Builds colga if needed and starts it under Mono, in Xvfb when there is no display.
set -e
cd "$(dirname "$0")"
dotnet build src/colga.csproj -nologo -v q
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono src/bin/Debug/net48/colga.exe "$@"
fi
exec xvfb-run -a -s "-screen 0 1280x1024x24" mono src/bin/Debug/net48/colga.exe "$@"
