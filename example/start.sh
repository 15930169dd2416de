#!/usr/bin/env bash
# Starts the host example: builds, lays out the web root (example/web), starts the SQL Server
# stand-in on 127.0.0.1:14330 (journal: example/slam.journal) and serves the site with Apache and
# mod_mono on http://127.0.0.1:8080/ until Ctrl-C. The receivers' event log goes to the folder it prints.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Slam.sln -nologo -v q
root="$PWD/example/web"
run="$(mktemp -d)"
chmod 755 "$run"
# Apache refuses to serve as root: it then runs as www-data.
user=$(id -un); group=$(id -gn)
if [ "$user" = root ]; then user=www-data; group=www-data; chown "$user" "$run"; fi
mono stubs/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.exe 14330 "$PWD/example/slam.journal" &
standin=$!
trap 'kill $standin 2>/dev/null; [ -f "$run/httpd.pid" ] && kill "$(cat "$run/httpd.pid")" 2>/dev/null; true' EXIT
cat > "$run/httpd.conf" <<CONF
ServerRoot /etc/apache2
ServerName 127.0.0.1
Listen 127.0.0.1:8080
PidFile $run/httpd.pid
ErrorLog $run/error.log
LoadModule mpm_prefork_module /usr/lib/apache2/modules/mod_mpm_prefork.so
LoadModule authz_core_module /usr/lib/apache2/modules/mod_authz_core.so
LoadModule mime_module /usr/lib/apache2/modules/mod_mime.so
LoadModule dir_module /usr/lib/apache2/modules/mod_dir.so
LoadModule mono_module /usr/lib/apache2/modules/mod_mono.so
User $user
Group $group
DocumentRoot $root
DirectoryIndex Default.aspx
TypesConfig /dev/null
AddType application/x-asp-net .aspx .ascx .config
MonoServerPath slam /usr/bin/mod-mono-server4
MonoApplications slam "/:$root"
MonoUnixSocket slam $run/mod_mono
MonoSetEnv slam MONO_EVENTLOG_TYPE=local:$run/eventlog
<Location />
  MonoSetServerAlias slam
  SetHandler mono
  Require all granted
</Location>
CONF
echo "Open http://127.0.0.1:8080/Default.aspx?list=Products and http://127.0.0.1:8080/_layouts/SLAM/LogSettings.aspx"
echo "SLAM's event log: $run/eventlog"
apache2 -f "$run/httpd.conf" -DFOREGROUND
