#!/bin/bash
# 构建全部部分并在 Mono + Xvfb 下运行全部测试；最后一行为 "N passed, N failed"。
# 用法：bash tests/run.sh [xunit.console 的参数，如 -class Tests.Lang.LangsTests]
# 开发时：BUILD_ROOT=/tmp/b OnlyTests=Lang bash tests/run.sh 只构建并运行 tests/Lang 下的测试。
set -e
cd "$(dirname "$0")/.."
if [ -n "$OnlyTests" ]; then
  dotnet build tests/Tests.csproj -nologo -v q -p:OnlyTests="$OnlyTests"
else
  dotnet build Bus.slnx -nologo -v q
fi
export MONO_IOMAP=all
RUNNER=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe)
OUT=${BUILD_ROOT:+$BUILD_ROOT/bin/Tests/Debug}
OUT=${OUT:-tests/bin/Debug}
# 运行器复制到测试输出目录再运行，使程序目录（AppDomain 基目录，即 Pather.DomainPath）为测试输出目录。
cp -n "$(dirname "$RUNNER")"/xunit.* "$OUT/"
set +e
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$OUT/$(basename "$RUNNER")" "$OUT/Tests.dll" -noappdomain -parallel none -xml "$OUT/results.xml" "$@"
RC=$?
set -e
python3 - "$OUT/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
p, f = int(a.get('passed')), int(a.get('failed')) + int(a.get('errors', 0))
print(f"{p} passed, {f} failed")
PY
exit $RC
