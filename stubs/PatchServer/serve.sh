#!/bin/sh
# Stand-in for the maker's patch server: serves a copy of this folder (version_linux.txt, its base URL on the port served, and the patch it names) over HTTP on 127.0.0.1, port $1 or 8000.
port="${1:-8000}" && served="$(mktemp -d)" && cp "$(dirname "$0")"/* "$served" && sed -i "s/:8000\//:$port\//" "$served/version_linux.txt" && exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$served"
