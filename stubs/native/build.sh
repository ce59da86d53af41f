#!/bin/sh
# Builds the native stand-ins (see each .c file's top) into the directory given, laid out the
# way the program looks for them under Mono ("kernel32.dll" also needs the dllmap in App.config):
#   libkernel32.so        "kernel32" and "kernel32.dll"          (found on LD_LIBRARY_PATH or beside the assembly)
#   libwinspool.Drv.so    "winspool.Drv"                         (same)
#   extend/osd/djosd.dll  "extend/osd/djosd.dll"                 (beside the assembly, or under the working directory)
#   extend/dorvovik/...   bpaas_api.dll and the folders DorvovikNative/QtUtils expect under the working directory
# Usage: stubs/native/build.sh <output dir>
set -e
out=${1:?usage: build.sh <output dir>}
src=$(dirname "$0")
cc=${CC:-gcc}
mkdir -p "$out/extend/osd" "$out/extend/dorvovik/ant-dorvovik" "$out/extend/dorvovik/sysOSLibs/x86" "$out/iotsdk"
$cc -shared -fPIC -O2 -o "$out/libkernel32.so" "$src/kernel32.c" -ldl
$cc -shared -fPIC -O2 -o "$out/libwinspool.Drv.so" "$src/winspool.c"
$cc -shared -fPIC -O2 -o "$out/extend/osd/djosd.dll" "$src/djosd.c"
$cc -shared -fPIC -O2 -o "$out/extend/dorvovik/ant-dorvovik/bpaas_api.dll" "$src/bpaas_api.c"
