#!/usr/bin/env bash
# Start command: builds, lays out the run folder (example/.run), starts the servers' stand-in on a
# free loopback port and runs the launcher with STUB_SERVER pointing at it.
# Usage: example/run.sh [offline|host|web|editor]
set -euo pipefail
MODE="${1:-offline}"
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/example/.run"
cd "$ROOT"
mkdir -p "$RUN"
dotnet build example/Example.csproj -nologo -v q > "$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
dotnet build stubs/Server/Server.csproj -nologo -v q >> "$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }

# The package: the runtime's own AOT assemblies, a built assembly as HotUpdate, the Login scene.
RUNTIME="$(dotnet --list-runtimes | awk '$1 == "Microsoft.NETCore.App" { gsub(/[][]/, "", $3); dir = $3 "/" $2 } END { print dir }')"
DLLS="$RUN/project/Assets/Game/Resources_moved/HotUpdateDlls"
SCENES="$RUN/project/Assets/Game/Scenes"
rm -rf "$RUN/project" "$RUN/StreamingAssets" "$RUN/cdn"
mkdir -p "$DLLS" "$SCENES" "$RUN/StreamingAssets" "$RUN/cdn/AIEducation"
cp "$RUNTIME/mscorlib.dll" "$RUNTIME/System.dll" "$RUNTIME/System.Core.dll" "$DLLS/"
cp example/bin/Debug/net10.0/LitJSON.dll "$DLLS/HotUpdate.dll"
: > "$SCENES/Login.unity"
VERSION=1.0.0
PKG="$RUN/StreamingAssets/yoo/DefaultPackage"
mkdir -p "$PKG"
echo "$VERSION" > "$PKG/DefaultPackage.version"
for f in "$DLLS"/* "$SCENES"/*; do
  name="$(basename "$f")"
  cp "$f" "$PKG/$name"
  printf '%s\t%s\t%s\n' "${f#$RUN/project/}" "$name" "$(stat -c %s "$f")" | sed 's|\.[a-z]*\t|\t|' >> "$PKG/DefaultPackage_$VERSION.manifest"
done
cp -r src/StreamingAssets/. "$RUN/StreamingAssets/"
mkdir -p "$RUN/cdn/AIEducation/Android/$VERSION"
cp "$PKG"/* "$RUN/cdn/AIEducation/Android/$VERSION/"
printf '更新日志\n- 资源包 %s\n' "$VERSION" > "$RUN/cdn/AIEducation/HotUpdateLog.txt"

PORT="$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$PORT" \
  --content "$RUN/cdn" --data "$RUN/data" > "$RUN/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.1; done
STUB_SERVER="http://127.0.0.1:$PORT" dotnet example/bin/Debug/net10.0/Example.dll "$MODE" "$RUN" src/Resources
