#!/usr/bin/env bash
# Ends what scripts/start.sh started, by the pids it recorded.
root=$(cd "$(dirname "$0")/.." && pwd)
for name in nginx fastcgi ftp sqlserver postgresql; do
    file=$root/.run/$name.pid
    [ -f "$file" ] || continue
    pid=$(cat "$file")
    if [ "$name" = postgresql ]; then kill "$pid" 2>/dev/null; else kill -- "-$pid" 2>/dev/null || kill "$pid" 2>/dev/null; fi
    rm -f "$file"
done
exit 0
