#!/bin/sh
# Stand-in for the maker's patch server: serves this folder (version_linux.txt and the patch it names) over HTTP on 127.0.0.1, port $1 or 8000.
cd "$(dirname "$0")" && exec python3 -m http.server "${1:-8000}" --bind 127.0.0.1
