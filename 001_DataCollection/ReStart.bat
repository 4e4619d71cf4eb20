@echo off
rem Waits a moment, then starts DataCollection.exe again from this folder.
timeout /t 3 /nobreak > nul
start "" "%~dp0DataCollection.exe"
