#!/usr/bin/env bash
# Builds the site and the tests, starts the site (start.sh), runs the xunit tests under Mono, stops the site.
set -u
top=$(cd "$(dirname "$0")" && pwd)
cd "$top"
export SITE_URL="http://127.0.0.1:${PORT:-8080}/"
dotnet build tests/Tests.csproj -nologo -v q || exit 1
./start.sh || { ./start.sh stop; exit 1; }
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48*/xunit.console.exe | head -n 1)
MONO_IOMAP=all mono "$runner" tests/bin/Tests.dll -noshadow -xml .run/results.xml "$@"
rc=$?
./start.sh stop
python3 - <<'PY' || true
import xml.etree.ElementTree as E
a = E.parse('.run/results.xml').getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit $rc
