#!/bin/sh
# Builds Setup.exe and runs the tests: a PDF printer stands in for a printer (licence printing),
# a virtual display (Xvfb) shows the wizard.
set -e
cd "$(dirname "$0")"
pgrep -x cupsd >/dev/null || cupsd
until lpstat -r >/dev/null 2>&1; do sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E 2>/dev/null
lpadmin -d PDF
MONO_IOMAP=all xvfb-run -a dotnet test tests/Setup.Tests
