@echo off
netsh advfirewall firewall delete rule name="MariaDB" >nul
netsh advfirewall firewall add rule name="MariaDB" dir=in action=allow protocol=TCP localport=3306
netsh advfirewall firewall delete rule name="Forest" >nul
netsh advfirewall firewall add rule name="Forest" dir=in action=allow protocol=TCP localport=7295-7299
