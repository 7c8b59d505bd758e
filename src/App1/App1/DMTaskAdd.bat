@echo off
schtasks /create /tn DMTask /tr "\"%~dp0EasySettings.exe\"" /sc onlogon /f
