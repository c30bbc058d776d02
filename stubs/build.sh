#!/bin/bash
# Builds the device stand-ins into stubs/bin/ (not committed): libcoredll.so (coredll.dll, for
# LD_LIBRARY_PATH), libptyserial.so (for LD_PRELOAD), and executable copies of the script
# stand-ins (wceload.exe, savereg.exe, for PATH). Needs gcc. Run from anywhere: bash stubs/build.sh
set -e
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$here/bin/libcoredll.so" "$here/coredll.c"
gcc -shared -fPIC -O2 -o "$here/bin/libptyserial.so" "$here/ptyserial.c" -ldl
for f in wceload.exe savereg.exe; do
    cp "$here/$f" "$here/bin/$f"
    chmod +x "$here/bin/$f" "$here/$f"
done
