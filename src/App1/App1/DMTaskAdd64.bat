@echo off
%windir%\Sysnative\schtasks.exe /create /tn DMTask /tr "\"%~dp0EasySettings.exe\"" /sc onlogon /f
