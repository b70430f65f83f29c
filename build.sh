#!/usr/bin/env bash
# Builds everything (native stand-ins, then the solution, laid out under out/) and runs every
# test exe under Mono and Xvfb. Closes with "N passed, N failed"; exits non-zero on a failure.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
for script in stubs/*/build.sh; do
  [ -f "$script" ] || continue
  bash "$script" || { echo "native stand-in failed: $script"; echo "0 passed, 1 failed"; exit 1; }
done
if ! dotnet build NortaRix.slnx -c Release -nologo -v q -clp:ErrorsOnly; then
  echo "0 passed, 1 failed"
  exit 1
fi
[ "${1:-}" = "--no-test" ] && exit 0
mkdir -p tests/results
passed=0 failed=0
for exe in tests/*/bin/Release/net48/*.Tests.exe; do
  name=$(basename "$exe" .exe)
  log="tests/results/$name.log"
  echo "== $name"
  for try in 1 2; do
    (cd "$(dirname "$exe")" && timeout 1500 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$name.exe" -parallelMode none -noColor) > "$log" 2>&1
    rc=$?
    # xvfb-run now and then hands over a display that is not up yet: run that exe once more.
    grep -q "Could not open display" "$log" || break
  done
  line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
  if [ -z "$line" ]; then
    echo "   no summary (exit $rc); see $log"; tail -20 "$log"
    failed=$((failed + 1)); continue
  fi
  total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
  errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
  fails=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
  skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
  notrun=$(sed -nE 's/.*Not Run: ([0-9]+).*/\1/p' <<<"$line"); notrun=${notrun:-0}
  echo "  $line"
  [ "$fails$errors" != "00" ] && grep -E "\[FAIL\]" -A12 "$log" | head -60
  passed=$((passed + total - errors - fails - skipped - notrun))
  failed=$((failed + fails + errors))
  # Mono may abort (exit 134) while the runner shuts down after its summary: the summary counts.
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
