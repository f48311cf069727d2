#!/usr/bin/env bash
# 编译并启动站点：服务替身 stubs/EosService (127.0.0.1:8100)、fastcgi-mono-server4 (127.0.0.1:9000)、
# nginx (http://127.0.0.1:8080/)。Ctrl-C 结束时停掉这里启动的一切。
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/SupplierReserve.csproj" -nologo -v q
dotnet build "$root/stubs/EosService/EosService.csproj" -nologo -v q -o "$root/stubs/EosService/bin"
mkdir -p /tmp/supplierreserve-nginx
trap 'kill $(jobs -p) 2>/dev/null' EXIT INT TERM
dotnet "$root/stubs/EosService/bin/EosService.dll" http://127.0.0.1:8100/ "$root/src/App_Data/OAOutbox.txt" &
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$root/src" -c "$root/nginx.conf" &
echo "站点: http://127.0.0.1:8080/SupplierReserve.aspx  http://127.0.0.1:8080/ReserveManage.aspx"
wait
