#!/usr/bin/env bash
# Builds the game and starts it on the Unity stand-in; commands on standard input (see host/Program.cs).
set -e
cd "$(dirname "$0")"
dotnet build host/Host.csproj -c Release -nologo -v q -clp:ErrorsOnly >&2
exec mono host/bin/Release/net48/Host.exe "$@"
