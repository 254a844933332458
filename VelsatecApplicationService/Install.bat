@echo off
sc create VelsatecApplicationService binPath= "%~dp0VelsatecApplicationService.exe" start= auto
sc start VelsatecApplicationService
