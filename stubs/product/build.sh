#!/bin/sh
# Builds the sample installation folder into $1 from the sources beside this script: a main
# product as a 32-bit and a 64-bit package, a group of two packages, an ungrouped package whose
# target folder is offered (a ControlEvent row names its feature's folder), a patch for the
# 64-bit main product, Setup.xml and the eLicenser installer stand-in. Every package describes its
# actions in an ActionText table.
set -e
src=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
out=$(cd "$1" && pwd)
cd "$src"
package() { # file name code version folder [wixl options]
    file=$1 name=$2 code=$3 version=$4 folder=$5
    shift 5
    wixl -o "$out/$file" -D Name="$name" -D Code="$code" -D Version="$version" -D Folder="$folder" -D ProgramFiles=ProgramFilesFolder "$@" package.wxs
    msibuild "$out/$file" -i ActionText.idt
}
package Studio.msi "Cytador Studio" "{5D1A1E10-0000-4000-8000-000000000001}" 5.0.0 Studio
package Studio_64bit.msi "Cytador Studio" "{5D1A1E10-0000-4000-8000-000000000002}" 5.0.0 Studio -a x64 -D ProgramFiles=ProgramFiles64Folder
package SoundsCore.msi "Cytador Sounds Core" "{5D1A1E10-0000-4000-8000-000000000003}" 1.0.0 Sounds
package SoundsExtra.msi "Cytador Sounds Extra" "{5D1A1E10-0000-4000-8000-000000000004}" 1.0.0 Sounds
package Tools.msi "Cytador Tools" "{5D1A1E10-0000-4000-8000-000000000005}" 2.1.0 Tools
msibuild "$out/Tools.msi" -i ControlEvent.idt
rm -f "$out/Studio.msp"
msibuild "$out/Studio.msp" -s "Cytador Studio 64bit 5.0.1 Update" Cytador "{5D1A1E10-0000-4000-8000-000000000002}" "{5D1A1E10-0000-4000-8000-0000000000FF}"
msibuild "$out/Studio.msp" -i MsiPatchMetadata.idt
msibuild "$out/Studio.msp" -a Cy500ToCy501 Cy500ToCy501.idt
cp Setup.xml eLicenserControlSetup.exe "$out/"
