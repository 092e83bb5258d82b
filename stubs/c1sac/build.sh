#!/bin/sh
# Builds the x64 stand-in c1sac.dll (fixed base, so that it loads at the same address each time the installer writes it anew).
cd "$(dirname "$0")" && x86_64-w64-mingw32-gcc -O2 -Wall -shared -s -Wl,--disable-dynamicbase -o c1sac.dll c1sac.c
