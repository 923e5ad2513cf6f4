#!/bin/bash
# Builds the site and serves it on 127.0.0.1:8080 with the providers' stand-in (stubs/providers.py) on 127.0.0.1:8081.
#   ./run.sh        serves until Ctrl-C
#   ./run.sh test   runs the tests against them, then stops what it started
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo
mkdir -p .run/tmp
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 stubs/providers.py selnoNia.Sample.MVC/Web.config > .run/providers.log 2>&1 &
fastcgi-mono-server4 /applications=/:"$PWD/selnoNia.Sample.MVC" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
nginx -p .run -c ../nginx.conf &
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done
if [ "$1" = test ]; then
    dotnet test tests --no-build
else
    echo "Open http://127.0.0.1:8080/ (after signing in, DebugTool is at http://127.0.0.1:8080/DebugTool)"
    wait
fi
