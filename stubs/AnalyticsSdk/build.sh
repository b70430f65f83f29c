#!/usr/bin/env bash
# Builds the analytics SDK stand-ins (libVZDirectorSdk.so, libSensorsSDK.so) beside this script.
set -eu
cd "$(dirname "$0")"
for lib in VZDirectorSdk SensorsSDK; do
  gcc -shared -fPIC -O2 -Wall -o "lib$lib.so" "$lib.c"
done
