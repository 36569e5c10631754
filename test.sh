#!/bin/bash
# 빌드하고, 띄우고, 테스트하고, 멈춘다. 마지막 줄: "N passed, N failed".
cd "$(dirname "$0")"
./build.sh || { echo "0 passed, 1 failed"; exit 1; }
./start.sh
dotnet test tests/AlriLia.Tests/AlriLia.Tests.csproj --no-build -nologo 2>&1 | tee run/test.log
STATUS=${PIPESTATUS[0]}
./start.sh stop
PASSED=$(grep -oE "Passed: +[0-9]+" run/test.log | tail -1 | grep -oE "[0-9]+")
FAILED=$(grep -oE "Failed: +[0-9]+" run/test.log | tail -1 | grep -oE "[0-9]+")
echo "${PASSED:-0} passed, ${FAILED:-0} failed"
[ "$STATUS" -eq 0 ] && [ "${FAILED:-0}" -eq 0 ] && [ "${PASSED:-0}" -gt 0 ]
