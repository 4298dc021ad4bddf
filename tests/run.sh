#!/bin/bash
# Builds the solution and runs every test under Mono (inside Xvfb for the WinForms tests).
# Tests run one after another; those with WinForms controls run on one GUI thread (tests/Gui.cs).
# Ends with the line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
dotnet build Branelor.sln -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f tests/results.xml
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/Branelor.Tests.dll -noshadow -parallel none -xml tests/results.xml "$@"
code=$?
[ -f tests/results.xml ] || { echo "0 passed, 1 failed"; exit 1; }
passed=$(grep -o 'passed="[0-9]*"' tests/results.xml | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' tests/results.xml | head -1 | grep -o '[0-9]*')
echo "$passed passed, $failed failed"
[ "$code" -eq 0 ] && [ "$failed" -eq 0 ]
