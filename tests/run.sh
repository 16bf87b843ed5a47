#!/usr/bin/env bash
# Builds Install and runs it under Xvfb as a user does: without Downloads.xml.
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/Install-master" -nologo -v q || exit 1
exe=$root/src/Install-master/bin/Debug/net48/Install.exe
t=$(mktemp -d); pass=0; fail=0
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
run() { # folder, answer
  export XDG_DESKTOP_DIR="$1/Mein Desktop"; mkdir -p "$XDG_DESKTOP_DIR/Download"
  (cd "$1" && printf "$2" | LANG=C.UTF-8 timeout 60 xvfb-run -a bash -c \
    '(while xdotool key Return; do sleep 0.5; done) & mono "$0"' "$exe" > out 2>&1)
}

mkdir "$t/empty"; run "$t/empty" ""
check "start logged" 'grep -q "DEBUG: \[APP \"Install.exe\" wurde gestartet\]" "$t/empty/Debug.log"'
check "missing Downloads.xml is FATAL" 'grep -q "FATAL: \[ System.IO.FileNotFoundException.*Downloads.xml" "$t/empty/Debug.log"'
check "ends with the prompt" '[[ $(cat "$t/empty/out") == *"Drücken sie eine beliebige Taste um die Anwendung zu beenden..." ]]'

rm -rf "$t"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
