#!/usr/bin/env bash
# ./run.sh test    installs what is missing, builds everything, starts Xvfb (where no DISPLAY is set)
#                  and the video site stand-in, and runs all tests.
# ./run.sh start   the same setup, then starts the program on the current DISPLAY.
set -e
cd "$(dirname "$0")"
as_root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }

packages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus ca-certificates-mono xvfb x11-apps
  libx11-dev gcc ffmpeg xdg-utils openssl curl python3"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  as_root apt-get update -q
  as_root env DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $missing
fi

dotnet build tests -v q -nologo
out=src/bin/Debug/net48
gcc -shared -fPIC -O2 -o $out/libuser32.so stubs/user32/user32.c -lX11
cp $out/libuser32.so $out/libUser32.so
gcc -shared -fPIC -O2 -o $out/libole32.so stubs/DirectShowLib/ole32.c
export LD_LIBRARY_PATH="$PWD/$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
stubs/site/start.sh

case "$1" in
  test)
    if [ -z "$DISPLAY" ]; then
      Xvfb :99 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
      export DISPLAY=:99
      for i in $(seq 50); do [ -S /tmp/.X11-unix/X99 ] && break; sleep 0.1; done
    fi
    export BROWSER="$PWD/tests/browser.sh"
    dotnet test tests --no-build -nologo
    ;;
  start)
    exec mono $out/ScreencastRecorder.exe
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
