#!/usr/bin/env bash
# Adds a user to the site's database: ./add-user.sh NAME PASSWORD [WINDOWS_NAME]
# The password is stored as SHA-256 of "NAME:PASSWORD".
set -eu
top=$(cd "$(dirname "$0")" && pwd)
db=${DB:-$top/src/NextGen/App_Data/Welririx.db}
[ -f "$db" ] || sqlite3 "$db" < "$top/src/NextGen/App_Data/schema.sql"
hash=$(printf '%s' "$1:$2" | sha256sum | cut -d' ' -f1)
# A value for .parameter set that binds as that text, whatever it holds: its bytes in hex, cast to text.
text() { echo "\"CAST(x'$(printf %s "$1" | od -An -tx1 -v | tr -d ' \n')' AS TEXT)\""; }
sqlite3 "$db" <<SQL
.parameter set @name $(text "$1")
.parameter set @hash $(text "$hash")
.parameter set @windows $([ -n "${3:-}" ] && text "$3" || echo NULL)
INSERT OR REPLACE INTO Users (UserName, PasswordHash, WindowsName) VALUES (@name, @hash, @windows);
SQL
echo "User $1 added to $db"
