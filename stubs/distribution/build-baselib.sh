#!/bin/sh
# Stand-in for the prebuilt baselib: builds external/baselib/Source/baselib.c into
# <output-directory>/baselib.a for "linux" (clang, ar) or "webgl" (emcc, emar).
# Usage: build-baselib.sh linux|webgl <output-directory>
set -e
here=$(cd "$(dirname "$0")" && pwd)
target=$1; out=$2
case "$target" in
    linux) cc=clang; ar=ar; flags=-fPIC ;;
    webgl) cc=emcc; ar=emar; flags= ;;
    *) echo "unknown target '$target' (linux or webgl)" >&2; exit 1 ;;
esac
mkdir -p "$out"
"$cc" -c -O2 $flags -I"$here/external/baselib/Include" "$here/external/baselib/Source/baselib.c" -o "$out/baselib.o"
rm -f "$out/baselib.a"
"$ar" rcs "$out/baselib.a" "$out/baselib.o"
rm -f "$out/baselib.o"
