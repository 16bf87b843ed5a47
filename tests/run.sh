#!/usr/bin/env bash
# Builds Install and runs it under Xvfb as a user does: without Downloads.xml, then downloading two files into a Download folder that is not there yet and answering y and n, and with a file the server lacks.
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/Install-master" -nologo -v q || exit 1
exe=$root/src/Install-master/bin/Debug/net48/Install.exe
t=$(mktemp -d); pass=0; fail=0
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
run() { # folder, answer
  export XDG_DESKTOP_DIR="$1/Mein Desktop"
  (cd "$1" && printf "$2" | LANG=C.UTF-8 PATH="$t/bin:$PATH" timeout 60 xvfb-run -a bash -c \
    '(while xdotool key Return; do sleep 0.5; done) & mono "$0"' "$exe" > out 2>&1)
}

mkdir "$t/empty"; run "$t/empty" ""
check "start logged" 'grep -q "DEBUG: \[APP \"Install.exe\" wurde gestartet\]" "$t/empty/Debug.log"'
check "missing Downloads.xml is FATAL" 'grep -q "FATAL: \[ System.IO.FileNotFoundException.*Downloads.xml" "$t/empty/Debug.log"'
check "ends with the prompt" '[[ $(cat "$t/empty/out") == *"Drücken sie eine beliebige Taste um die Anwendung zu beenden..." ]]'

mkdir -p "$t/www" "$t/bin"; echo Hallo > "$t/www/a.txt"; head -c 400000 /dev/urandom > "$t/www/b.bin"
printf '#!/bin/sh\nfor a; do echo "$a"; done >> opened\n' > "$t/bin/xdg-open"; chmod +x "$t/bin/xdg-open"
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server --bind 127.0.0.1 -d "$t/www" "$port" > /dev/null 2>&1 & srv=$!
sleep 1
for answer in y n; do
  d=$t/$answer; mkdir "$d"
  printf '<Files><NumberOfFilesToDownload>2</NumberOfFilesToDownload>
<Download1><URL>http://127.0.0.1:%s/a.txt</URL><NAME>a.txt</NAME></Download1>
<Download2><URL>http://127.0.0.1:%s/b.bin</URL><NAME>b.bin</NAME></Download2></Files>' "$port" "$port" > "$d/Downloads.xml"
  run "$d" "$answer\n"
done
dl="$t/y/Mein Desktop/Download"
for f in a.txt b.bin; do
  check "$f downloaded" 'cmp -s "$t/www/$f" "$dl/$f"'
  check "$f logged" 'grep -q "DEBUG: \[Die Datei $f wird von http://127.0.0.1:$port/$f heruntergeladen\]" "$t/y/Debug.log" && grep -q "INFO: \[Die Datei $f wurde heruntergeladen\]" "$t/y/Debug.log"'
done
check "progress shown" 'grep -q "Lädt b.bin herunter" "$t/y/out"'
check "y: folder and files opened" '[ "$(sort "$t/y/opened")" = "$(printf "%s\n" "$dl"{,/a.txt,/b.bin} | sort)" ] && grep -q "Die Anwendungen wuden gestartet" "$t/y/out"'
check "n: only the folder opened" '[ "$(cat "$t/n/opened")" = "$t/n/Mein Desktop/Download" ] && ! grep -q gestartet "$t/n/out"'
d=$t/bad; mkdir "$d"
printf '<Files><NumberOfFilesToDownload>1</NumberOfFilesToDownload><Download1><URL>http://127.0.0.1:%s/fehlt.exe</URL><NAME>fehlt.exe</NAME></Download1></Files>' "$port" > "$d/Downloads.xml"
run "$d" "y\n"
check "failed download is FATAL and not started" 'grep -q "FATAL: \[ System.Net.WebException.*(404)" "$d/Debug.log" && ! grep -q INFO "$d/Debug.log" && [ "$(cat "$d/opened")" = "$d/Mein Desktop/Download" ]'
kill $srv; rm -rf "$t"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
