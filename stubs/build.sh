#!/bin/sh
# Builds the native stand-ins in this folder into stubs/out/lib<name>.so; the projects copy them
# beside their assemblies, where Mono looks for a DllImport's lib<name>.so.
set -e
cd "$(dirname "$0")"
mkdir -p out
for src in *.c; do
	name="${src%.c}"
	gcc -shared -fPIC -O2 -Wall -o "out/lib$name.so" "$src" -lpthread
done
