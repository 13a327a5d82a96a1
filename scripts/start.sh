#!/usr/bin/env bash
# Builds everything, then serves RSS Reporter in the foreground until Ctrl-C.
set -e
cd "$(dirname "$0")"
bash build.sh
exec bash serve.sh
