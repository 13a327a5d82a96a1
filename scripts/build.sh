#!/usr/bin/env bash
# Builds the library, the web application (into 001_Code/src/bin), the installer and its example, and the tests.
set -e
cd "$(dirname "$0")/.."
for project in 001_Code/src/RssReporter.csproj 002_RssReporterConfigure/example/InstallExample.csproj tests/Tests.csproj; do
    dotnet build -nologo -v q "$project"
done
