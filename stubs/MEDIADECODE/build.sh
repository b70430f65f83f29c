#!/usr/bin/env bash
# Builds the decoder stand-in libMEDIADECODE.so beside this script, over Debian's ffmpeg libraries
# (libavformat-dev, libavcodec-dev, libswscale-dev, libswresample-dev, libavutil-dev, pkg-config).
set -eu
cd "$(dirname "$0")"
libs="libavformat libavcodec libswscale libswresample libavutil"
gcc -shared -fPIC -O2 -Wall -o libMEDIADECODE.so MEDIADECODE.c $(pkg-config --cflags --libs $libs) -lpthread
