@echo off
sc stop VelsatecApplicationService
sc delete VelsatecApplicationService
