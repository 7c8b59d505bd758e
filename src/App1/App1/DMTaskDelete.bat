@echo off
schtasks /delete /tn DMTask /f
