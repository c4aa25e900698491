#!/bin/bash
# 启动程序：在 127.0.0.1 上运行替身服务器（stubs/Server），再在 Mono 下运行客户端，以给定的教师登录。
# 用法：./start.sh [用户名 密码]   省略时用上次登录的教师（RecentLogin 的自动登录项）。
# 需要图形显示；没有时：xvfb-run -a ./start.sh wangli wl2024
# 客户端按 set.config 连接 127.0.0.1:8080（ReqHelper 的 THHP 端口），替身服务器就在这里监听。
set -e
cd "$(dirname "$0")"
OUT=${BUILD_ROOT:+$BUILD_ROOT/bin/}
CLIENT=${OUT:-Bus.Start/bin/}${OUT:+Bus.Start/}Debug/Bus.Start.exe
SERVER=${OUT:-stubs/Server/bin/}${OUT:+Server/}Debug/StandInServer.exe

# 没有构建过或源文件比程序新时构建。
build() { # build 程序 项目 源目录…
  local exe=$1 proj=$2; shift 2
  if [ ! -f "$exe" ] || [ -n "$(find "$@" -newer "$exe" -type f -not -path '*/bin/*' -not -path '*/obj/*' -print -quit)" ]; then
    dotnet build "$proj" -nologo -v q >&2
  fi
}
build "$CLIENT" Bus.Start/Bus.Start.csproj Bus.Apx/ Bus.Core/ Bus.Lang/ Bus.Tools/ Simple/ Simple.Forms/ Bus.Start/
build "$SERVER" stubs/Server/Server.csproj stubs/Server/

mono "$SERVER" --thhp 8080 --http 8081 &
SRV_PID=$!
trap 'kill $SRV_PID 2>/dev/null' EXIT
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null && break
  kill -0 $SRV_PID 2>/dev/null || { echo "替身服务器没有启动（端口 8080/8081 被占用？）" >&2; exit 1; }
  sleep 0.2
done
MONO_IOMAP=all mono "$CLIENT" "$@"
