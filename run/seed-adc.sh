#!/bin/bash
# Puts a host example's input on the web service stand-in at the ADCURL of the registry's first installed
# product: starts a session for the sign-on token (an unknown token is an account of the default firm),
# creates the folders of the file's path and any further folders, and writes the file. Paths are in the
# folders collection, e.g. "Acme/Lease/Welcome.msg". Exit code 1 when the web service does not answer.
#   seed-adc.sh <registry folder> <token> <file path> <file content> [folder ...]
URLS=$(ls "$1/LocalMachine/software/minerex west/pa/installedproducts/"*/producturls/prod/values.xml | head -1)
ADC=$(sed -n 's/.*name="ADCURL" type="string">\([^<]*\)<.*/\1/p' "$URLS")
FOLDERS="$ADC/remote/dav/$(sed -n 's/.*name="ADCVERSION" type="string">\([^<]*\)<.*/\1/p' "$URLS")/folders"
COOKIES=$(mktemp "${TMPDIR:-/tmp}/adc-seed.XXXXXX")
trap 'rm -f "$COOKIES"' EXIT
curl -sf -c "$COOKIES" -X POST "$ADC/Remote/Session/v1/Start" -H 'Content-Type: application/json' \
  -d "{\"SignonToken\":\"$2\",\"SoftwareVersion\":\"1.0\"}" >/dev/null \
  || { echo "seed-adc: the web service at $ADC does not answer (run/start-agent.sh starts it)" >&2; exit 1; }
FILE=$3 CONTENT=$4
shift 4
IFS=/ read -ra PARTS <<<"$(dirname "$FILE")"
for part in "${PARTS[@]}"; do
  folder="${folder:+$folder/}$part"
  curl -s -b "$COOKIES" -X MKCOL "$FOLDERS/${folder// /%20}" >/dev/null
done
for folder in "$@"; do
  curl -s -b "$COOKIES" -X MKCOL "$FOLDERS/${folder// /%20}" >/dev/null
done
curl -sf -b "$COOKIES" -X PUT "$FOLDERS/${FILE// /%20}" --data-binary "$CONTENT" >/dev/null
echo "seed-adc: the web service at $ADC holds $FILE $*" >&2
