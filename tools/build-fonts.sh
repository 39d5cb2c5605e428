#!/bin/sh
# Builds the SpriteFont XNB files in src/Content from their .spritefont descriptions (DejaVu Sans,
# Debian package fonts-dejavu-core) with MonoGame's content builder 3.8.3. Run from the repository root.
set -e
[ -x /tmp/mgcb/mgcb ] || dotnet tool install --tool-path /tmp/mgcb dotnet-mgcb --version 3.8.3
/tmp/mgcb/mgcb /quiet /platform:DesktopGL /outputDir:src/Content /intermediateDir:/tmp/mgcb-obj /workingDir:src/Content \
  /importer:FontDescriptionImporter /processor:FontDescriptionProcessor \
  /build:menufont.spritefont /build:gamefont.spritefont /build:GamerTagFont.spritefont
