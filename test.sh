#!/usr/bin/env bash
# Builds the library, the manager stand-in, the example and the tests, then runs the tests under mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build zenroTia.slnx
mono "$(dotnet msbuild tests -getProperty:XunitConsole48Path)" tests/bin/Debug/net48/zenroTia.Manager.Data.Tests.dll
