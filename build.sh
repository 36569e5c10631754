#!/bin/bash
# AlriLia Web API 빌드: 필요한 Debian 패키지를 설치하고 web/ 과 tests/ 를 빌드한다.
set -e
cd "$(dirname "$0")"

PACKAGES="mono-complete mono-fastcgi-server4 nginx-light fonts-nanum mariadb-server python3-aiosmtpd python3-pymysql"
MISSING=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || MISSING="$MISSING $p"
done
if [ -n "$MISSING" ]; then
    echo "installing:$MISSING"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $MISSING >/dev/null
fi

dotnet build web/DRABETRO.AlriLia.Application.Web.Api.csproj -nologo -v q
dotnet build tests/AlriLia.Tests/AlriLia.Tests.csproj -nologo -v q
