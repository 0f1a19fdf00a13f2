#!/bin/sh
# Stand-in for the maker's patcher (Patcher/patcher.sh beside the game's data folder): unpacks the patch ($1, a .tar.gz) into the app folder ($2).
tar -xzf "$1" -C "$2"
