#!/usr/bin/env bash
# Builds CopyMT and runs it under mono on terminal folder trees made in a temporary folder.
cd "$(dirname "$0")/.." || exit 2
dotnet build src -nologo -v q || exit 1
export MONO_IOMAP=all
exe=src/bin/Debug/net48/CopyMT.exe
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
pass=0; fail=0
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }

# MQL4 source: child.txt goes to every MQL5 Files folder; one with other text but the same
# line count is kept, one with another line count is replaced.
t=$tmp/Terminal
mkdir -p $t/A/MQL4/Files $t/B/MQL5/Files $t/C/MQL5/Files $t/D/MQL5/Files $t/E/MQL5 $t/F/MQL4/Files
printf 'one\ntwo\n' > $t/A/MQL4/Files/child.txt
printf 'old\n' > $t/C/MQL5/Files/child.txt
printf 'other\ntext\n' > $t/D/MQL5/Files/child.txt
out=$(mono $exe $t/A/MQL4/Files)
check "child.txt copied" 'cmp -s $t/A/MQL4/Files/child.txt $t/B/MQL5/Files/child.txt'
check "other line count replaced" 'cmp -s $t/A/MQL4/Files/child.txt $t/C/MQL5/Files/child.txt'
check "same line count kept" '[ "$(cat $t/D/MQL5/Files/child.txt)" = "$(printf "other\ntext")" ]'
check "MQL5 without Files skipped" '[ -z "$(ls $t/E/MQL5)" ]'
check "MQL4 Files untouched" '[ -z "$(ls $t/F/MQL4/Files)" ]'
check "output names each target" '[ "$(sort <<< "$out")" = "$(for d in B C D; do echo " Path MQL5 $t/$d/MQL5  copy  child.txt"; done)" ]'

# MQL5 source: parent.txt goes to the MQL4 Files folders.
printf 'p\n' > $t/B/MQL5/Files/parent.txt
mono $exe $t/B/MQL5/Files > /dev/null
check "parent.txt copied" 'cmp -s $t/B/MQL5/Files/parent.txt $t/A/MQL4/Files/parent.txt && cmp -s $t/B/MQL5/Files/parent.txt $t/F/MQL4/Files/parent.txt'

# No source file: nothing is copied.
n=$tmp/none/Terminal
mkdir -p $n/A/MQL4/Files $n/B/MQL5/Files
mono $exe $n/A/MQL4/Files > /dev/null
rc=$?
check "no source copies nothing" '[ $rc = 0 ] && [ -z "$(ls $n/B/MQL5/Files)" ]'

check "no argument prints No args" '[ "$(mono $exe 2> /dev/null | head -1)" = "No args" ]'

# Four arguments: sent to the stub signals service, spaces stripped.
port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
p=$(port)
python3 stubs/signals_server.py $p $tmp/signals.txt 2> /dev/null &
stub=$!
for i in $(seq 50); do (exec 3<> /dev/tcp/127.0.0.1/$p) 2> /dev/null && break; sleep 0.1; done
# Input is an open pipe with no Enter coming, as in an unattended run: the send must still end.
out=$(SIGNALS_URL=http://127.0.0.1:$p timeout 5 mono $exe "T 1" "a b" c "d  e" < <(sleep 10))
rc=$?
kill $stub
check "unattended send ends" '[ $rc = 0 ]'
check "send arrives" '[ "$(cat $tmp/signals.txt)" = "$(printf "T1\tab\tc\tde")" ]'
check "send prints url" '[ "$out" = "url=http://127.0.0.1:$p/Comments/Setdata?title=T1&content1=ab&content2=c&content3=de" ]'

out=$(SIGNALS_URL=http://127.0.0.1:$(port) mono $exe a b c d < /dev/null 2>&1)
rc=$?
check "failed send is silent" '[ $rc = 0 ] && [ -z "$out" ]'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
