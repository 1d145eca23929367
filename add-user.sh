#!/usr/bin/env bash
# Adds a user to the site's database: ./add-user.sh NAME PASSWORD [WINDOWS_NAME]
# The password is stored as SHA-256 of "NAME:PASSWORD".
set -eu
top=$(cd "$(dirname "$0")" && pwd)
db=${DB:-$top/src/NextGen/App_Data/Welririx.db}
[ -f "$db" ] || sqlite3 "$db" < "$top/src/NextGen/App_Data/schema.sql"
hash=$(printf '%s' "$1:$2" | sha256sum | cut -d' ' -f1)
sqlite3 "$db" "INSERT OR REPLACE INTO Users (UserName, PasswordHash, WindowsName) VALUES ('$(printf %s "$1" | sed "s/'/''/g")', '$hash', $( [ -n "${3:-}" ] && echo "'$(printf %s "$3" | sed "s/'/''/g")'" || echo NULL ));"
echo "User $1 added to $db"
