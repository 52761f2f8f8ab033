#!/usr/bin/env bash
# Starts the built program on a folder of its own, as a user would, and checks it with curl and xdotool.
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0" "$@"
cd "$(dirname "$0")/.."
exe=bin/Debug/net48/WebServerSample.exe
site=$(mktemp -d)
mkdir "$site/both" "$site/one"
echo hello > "$site/a.txt"
echo index > "$site/both/index.html"
echo default | tee "$site/both/default.htm" > "$site/one/default.htm"
pass=0; fail=0
check(){
	if [ "$2" = "$3" ]; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1: got '$2', wanted '$3'"; fi
}
mono $exe "$site" 8093 /web "index.html|default.htm" & server=$!
for i in $(seq 50); do curl -s -o /dev/null localhost:8093/ && break; sleep 0.2; done
check serving "$(curl -s localhost:8093/web/a.txt) $(curl -s -o /dev/null -w '%{http_code}' localhost:8093/web/none.txt)" "hello 404"
check "default documents" "$(curl -s localhost:8093/web/both/) $(curl -s localhost:8093/web/one/)" "index default"
refused(){
	mono $exe "$site" "$1" / "" > /dev/null 2>&1 & local pid=$!
	timeout 20 xdotool search --sync --onlyvisible --name "CalviTia Web Server" windowfocus --sync key Return \
		&& timeout 10 tail --pid=$pid -f /dev/null && echo refused || { kill $pid; echo running; }
}
check "refusing to start" "$(refused 8093) $(refused abc)" "refused refused"
kill $server
rm -rf "$site"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
