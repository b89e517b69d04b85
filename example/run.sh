#!/usr/bin/env bash
# Runs the example against the mail stand-in: starts stubs/MailServer on a temporary folder, runs
# the example with SSL_CERT_FILE naming the stand-in's certificate, lists the mails that arrived
# and stops the stand-in. Usage: bash example/run.sh <recipient e-mail> <licence owner> <secret>
set -eu
cd "$(dirname "$0")/.."
mail=$(mktemp -d)
for project in stubs/MailServer example; do
    dotnet build $project -v q -nologo > "$mail/build.log" || { cat "$mail/build.log"; exit 1; }
done

dotnet stubs/MailServer/bin/Debug/net10.0/MailServer.dll "$mail" > "$mail/server.log" &
server=$!
trap 'kill $server' EXIT
until grep -q Listening "$mail/server.log"; do
    kill -0 $server
    sleep 0.2
done

SSL_CERT_FILE="$mail/localhost.pem" dotnet example/bin/Debug/net10.0/Example.dll "$@"
echo "Mails that arrived in $mail:"
grep -h Saved "$mail/server.log"
