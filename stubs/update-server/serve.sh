#!/usr/bin/env bash
# Stand-in for the update server: zips each folder of dashboards/ into the archive the manifest
# names (its top folder kept), then serves this folder on 127.0.0.1:8765.
set -euo pipefail
cd "$(dirname "$0")"
for dir in dashboards/*/; do
    name=$(basename "$dir")
    rm -f "$name.simhubdash"
    python3 -m zipfile -c "$name.simhubdash" "dashboards/$name"
done
exec python3 -m http.server 8765 --bind 127.0.0.1
