#!/bin/bash
# Builds the program and its tests, starts what they need, runs them under Mono.
cd "$(dirname "$0")"
dotnet build tests/FincasBox.Tests.csproj -nologo -v q || exit 1
. scripts/servicios.sh
export MONO_IOMAP=all LANG=es_ES.UTF-8
xml=/tmp/fincasbox/resultados.xml
rm -f "$xml"
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/FincasBox.Tests.dll -parallel none -noshadow -xml "$xml" "$@"
passed=$(grep -o 'passed="[0-9]*"' "$xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-1} failed"
[ "${failed:-1}" = 0 ] && [ "${passed:-0}" != 0 ]
