#!/usr/bin/env bash
# Stand-in for the setup-file download server (http://downloads.example:3000/downloads/SetupFiles/) that
# lorlaVia's 下载安装文件 reads. It lays out small packages in folder $2 and serves them with python's
# static HTTP server on port $3. Each program/installer inside is a copy of stubs/SetupTool's exe ($1).
# /etc/hosts must map downloads.example to 127.0.0.1.
# usage: serve.sh SetupTool.exe ROOTDIR [PORT]
set -euo pipefail
tool=$1; root=$2; port=${3:-3000}
files=$root/downloads/SetupFiles
rm -rf "$root"; mkdir -p "$files"
python3 - "$tool" "$files" <<'PY'
import sys, zipfile
tool, files = sys.argv[1], sys.argv[2]
exe = open(tool, 'rb').read()
def pack(name, entries):
    with zipfile.ZipFile(f'{files}/{name}', 'w') as z:
        for path, data in entries.items():
            z.writestr(path, data)
for app in ['Maxmis', 'Maxvip', 'Elritec', 'WinPuma', 'zgprint', 'solriVia', 'Puma']:
    pack(('solrivia' if app == 'solriVia' else app) + '.zip', {f'{app}/{app}.exe': exe, f'{app}/{app}.ini': '[Main]\r\nServer=\r\n'})
pack('Tiger.zip', {'Tiger/Tiger.exe': exe, 'Tiger/Tiger.ini': '[Main]\r\nServer=\r\n',
                   'Tiger/bill_print/db500001/bill.txt': 'bill print forms\r\n'})
pack('MaxposSetup.zip', {'MaxposSetup/Maxpos/Maxpos.exe': exe, 'MaxposSetup/Maxpos/Maxpos.ini': '[Main]\r\nCorpid=\r\n'})
for v in ['mariadb-10.1.38-winx64', 'mariadb-10.1.38-win32', 'mariadb-10.1.13-win32']:
    pack(v + '.zip', {f'{v}/bin/mysql_install_db.exe': exe, f'{v}/README': 'MariaDB package\r\n'})
for name in ['mysql-connector-odbc-5.1.11-win32.msi', 'HeidiSQL_Setup.exe', 'sysdiag-all-5.0.17.4.exe']:
    open(f'{files}/{name}', 'wb').write(exe)
PY
cd "$root"
exec python3 -m http.server "$port" --bind 127.0.0.1
