#!/usr/bin/env bash
# Local stand-ins for the three clouds: S3 (moto), Azure Blob (Azurite) and Google Cloud Storage
# (stubs/gcs-standin.js). Starts them on free loopback ports, creates the test buckets/containers,
# exports their settings, runs the given command with them, stops the stand-ins, exits with its code.
# Usage: bash stubs/standins.sh dotnet test tests      (or: bash stubs/standins.sh bash)
# Exports: S3_SERVICE_URL S3_ACCESS_KEY S3_SECRET_KEY AZ_SAS_URI GCS_PROXY GCS_CERT_FILE GCS_CRED_FILE
set -euo pipefail
[ $# -gt 0 ] || { echo "usage: bash $0 COMMAND [ARGS...]" >&2; exit 2; }
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
tmp=$(mktemp -d)
pids=()
declare -A pid_of

alive() { [ -e "/proc/$1" ] && ! grep -qs '^State:[[:space:]]*Z' "/proc/$1/status"; }
stop() {
  local p
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  for p in "${pids[@]}"; do
    for _ in $(seq 30); do alive "$p" || break; sleep 0.1; done
    kill -9 "$p" 2>/dev/null || true
    wait "$p" 2>/dev/null || true
  done
  rm -rf "$tmp"
}
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

# start NAME COMMAND...: run a server in the scratch dir, output to $tmp/NAME.log, pid recorded.
start() {
  local name=$1; shift
  (cd "$tmp" && exec "$@" </dev/null >"$tmp/$name.log" 2>&1) &
  pids+=($!); pid_of[$name]=$!
}
# ready NAME TEST...: wait (up to ~20 s) until TEST succeeds; on failure show the log tail.
ready() {
  local name=$1 pid=${pid_of[$1]}; shift
  for _ in $(seq 200); do
    "$@" && return 0
    alive "$pid" || break
    sleep 0.1
  done
  echo "standins: $name did not start; end of its log:" >&2
  tail -n 30 "$tmp/$name.log" >&2
  exit 1
}
lcurl() { curl --noproxy '*' -s "$@"; }   # loopback only: never through a proxy
answers() { lcurl -o /dev/null --max-time 2 "$1"; }

if [ ! -e "$here/node_modules/.bin/azurite-blob" ]; then
  echo "standins: installing Azurite (npm ci)..." >&2
  npm ci --prefix "$here" --no-audit --no-fund --loglevel=error </dev/null >&2
fi

read -r s3_port az_port gcs_port < <(python3 -c '
import socket
ss = [socket.socket() for _ in range(3)]
for s in ss: s.bind(("127.0.0.1", 0))
print(*[s.getsockname()[1] for s in ss])')

# --- S3: moto ---
start s3 python3 -m moto.server -H 127.0.0.1 -p "$s3_port"
# --- Azure Blob: Azurite (node run directly on the script the bin links to, not via npx) ---
start azurite node "$(readlink -f "$here/node_modules/.bin/azurite-blob")" --blobHost 127.0.0.1 \
  --blobPort "$az_port" --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent
# --- Google Cloud Storage: our own stand-in ---
mkdir -p "$tmp/gcs"
start gcs node "$here/gcs-standin.js" --port "$gcs_port" --dir "$tmp/gcs" \
  --buckets test-bucket,readme-bucket

ready s3 answers "http://127.0.0.1:$s3_port/"
ready azurite answers "http://127.0.0.1:$az_port/"
ready gcs grep -qx ready "$tmp/gcs.log"

export S3_SERVICE_URL="http://127.0.0.1:$s3_port" S3_ACCESS_KEY=test S3_SECRET_KEY=test
for b in test-bucket readme-bucket root-bucket; do
  lcurl -f -o /dev/null -X PUT "$S3_SERVICE_URL/$b" || { echo "standins: cannot create S3 bucket $b" >&2; exit 1; }
done

# Account SAS for Azurite's well-known dev account (string-to-sign of service version 2020-12-06).
sas=$(python3 -c '
import base64, datetime, hashlib, hmac, urllib.parse
key = base64.b64decode("Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==")
se = (datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(days=1)).strftime("%Y-%m-%dT%H:%M:%SZ")
q = dict(sv="2020-12-06", ss="b", srt="sco", sp="rwdlacup", se=se)
sts = "\n".join(["devstoreaccount1", q["sp"], q["ss"], q["srt"], "", se, "", "", q["sv"], "", ""])
q["sig"] = base64.b64encode(hmac.new(key, sts.encode(), hashlib.sha256).digest()).decode()
print(urllib.parse.urlencode(q))')
az="http://127.0.0.1:$az_port/devstoreaccount1"
export AZ_SAS_URI="$az?$sas"
for c in test-container readme-container; do
  code=$(lcurl -o /dev/null -w '%{http_code}' -X PUT "$az/$c?restype=container&$sas" \
    -H 'x-ms-version: 2020-12-06' -H 'Content-Length: 0')
  [ "$code" = 201 ] || { echo "standins: creating container $c gave HTTP $code" >&2; exit 1; }
done
code=$(lcurl -o /dev/null -w '%{http_code}' "$az?comp=list&$sas" -H 'x-ms-version: 2020-12-06')
[ "$code" = 200 ] || { echo "standins: listing containers gave HTTP $code" >&2; exit 1; }

export GCS_PROXY="http://127.0.0.1:$gcs_port" GCS_CERT_FILE="$tmp/gcs/gcs-cert.pem" \
  GCS_CRED_FILE="$tmp/gcs/gcs-cred.json"

set +e
"$@"
rc=$?
set -e
exit "$rc"
