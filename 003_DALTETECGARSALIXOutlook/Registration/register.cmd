@echo off
rem Registers the GARSALIX add-in from this folder (the build output): COM registration (machine-wide)
rem of the add-in class (DALTETEC.GARSALIX.Outlook.Connect) and of the task-pane control
rem (DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane), then the Outlook add-in key of the current user.
rem Run it from an administrator prompt; pass 32 for a 32-bit Office.
set REGASM=%WINDIR%\Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe
if "%1"=="32" set REGASM=%WINDIR%\Microsoft.NET\Framework\v4.0.30319\RegAsm.exe
"%REGASM%" /codebase "%~dp0DALTETEC.GARSALIX.Outlook.dll" || exit /b 1
"%REGASM%" /codebase "%~dp0DALTETEC.GARSALIX.Infrastructure.dll" || exit /b 1
reg import "%~dp0DALTETEC.GARSALIX.Outlook.reg"
