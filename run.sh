#!/bin/bash
# Builds the program and starts it with the stand-ins it needs (Xvfb when there is no display).
cd "$(dirname "$0")"
dotnet build FincasBox.csproj -nologo -v q || exit 1
. scripts/servicios.sh
export MONO_IOMAP=all LANG=es_ES.UTF-8
echo "Display $DISPLAY"
exec mono bin/Debug/net48/FincasBox.exe
