#!/usr/bin/env bash
# Builds the service, then starts, calls and stops it with mono-service, as its users run it.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
exe=$root/src/bin/Debug/net48/WCFServiceSampleWindowsServiceHost.exe
url=http://localhost:8733/WCFServiceSample/Service1/
work=$(mktemp -d)
passed=0 failed=0 pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$work"' EXIT

check() { # check NAME COMMAND...
    if "${@:2}"; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1"; fi
}
wait_for() { for _ in $(seq 150); do "$@" && return 0; sleep 0.2; done; return 1; }
gone() { ! kill -0 "$1" 2>/dev/null; }
log() { cat "$work/$1/"'c:\temp\WCFLog.txt' 2>/dev/null; }
done_lines() { log "$1" | grep -o 'WCF: [A-Za-z ]*successfully' | paste -sd,; }
started() { log "$1" | grep -q "WCF: Service Started successfully\|WCF: Error in opening Host"; }
call() {
    curl -s -m 10 -H 'Content-Type: text/xml' -H 'SOAPAction: "http://tempuri.org/IService1/GetData"' \
        -d "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetData xmlns=\"http://tempuri.org/\"><value>$1</value></GetData></s:Body></s:Envelope>" \
        "$url" | grep -q "<GetDataResult>You entered: $1</GetDataResult>"
}
start() { # start RUN: mono-service in a fresh working directory, as the service control manager would
    mkdir "$work/$1" && (cd "$work/$1" && mono-service -l:service.lock "$exe")
    wait_for test -s "$work/$1/service.lock" && pids+=("$(cat "$work/$1/service.lock")")
    wait_for started "$1"
}
stop() { local pid; pid=$(cat "$work/$1/service.lock") && kill -TERM "$pid" && wait_for gone "$pid"; }

dotnet build "$root/src" -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }

start serve
check "start: host opens" test "$(done_lines serve)" \
    = "WCF: Host open successfully,WCF: Service Started successfully"
check "serve: GetData answers with the value sent" eval "call 42 && call -7"
check "stop: service exits on SIGTERM" stop serve
check "stop: log has the start lines, then the stop lines" test "$(done_lines serve)" \
    = "WCF: Host open successfully,WCF: Service Started successfully,WCF: Host close successfully,WCF: Stopped successfully"

python3 -m http.server 8733 --bind 127.0.0.1 >/dev/null 2>&1 &
pids+=($!)
wait_for curl -s -o /dev/null http://127.0.0.1:8733/
start held
check "start on a held port: log has the open error" eval "log held | grep -q 'WCF: Error in opening Host : '"
check "stop after a failed start: exits, no close line" eval "stop held && ! log held | grep -q 'Host close'"

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
