#!/usr/bin/env bash
# Runs the add-in in the Outlook stand-in with the tenant server stand-in, on the example mail.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all JAEGER_AGENT_HOST=127.0.0.1
bin=bin/Debug/net48
for project in stubs/TenantServer stubs/OutlookHost; do dotnet build "$project" -nologo -v q >/dev/null; done
work=$(mktemp -d)
mono stubs/TenantServer/$bin/TenantServer.exe http://127.0.0.1:8085/ example/tenants.json "$work/server" &
server=$!
trap 'kill $server' EXIT
sleep 1
# The add-in's registry values (Mono keeps them under ~/.mono/registry).
cat > "$work/reg.cs" <<CS
class R { static void Main(string[] a) { using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Outlook\Addins\GarroniaAddIn")) {
  k.SetValue("OrganizationApiKey", "11111111-1111-1111-1111-111111111111"); k.SetValue("DataFolderName", a[0]); k.SetValue("ServerAddress", "http://127.0.0.1:8085"); } } }
CS
mcs -out:"$work/reg.exe" "$work/reg.cs" >/dev/null && mono "$work/reg.exe" "$work/addin"
xvfb-run -a mono stubs/OutlookHost/$bin/OutlookHost.exe send example/mail.json "$work/outbox"
for mail in "$work"/outbox/*/mail.json; do
  echo "== delivered: $mail"; cat "$mail"; echo
  echo "== bob reads it"
  xvfb-run -a mono stubs/OutlookHost/$bin/OutlookHost.exe read "$mail" bob@example.org
done
