#!/bin/sh
# Stand-in for the update server: serves stubs/sample/Dratavo.app as the Release channel on 127.0.0.1:PORT.
app=$(cd "$(dirname "$0")/sample/Dratavo.app" && pwd)
root=$(mktemp -d)
mkdir "$root/Release"
tar -czf "$root/Release/update.tar.gz" -C "$app" .
grep -A1 CFBundleVersion "$app/Contents/Info.plist" | sed -n 's|.*<string>\(.*\)</string>.*|\1|p' > "$root/Release/version.txt"
cd "$root" && exec python3 -m http.server "$1" --bind 127.0.0.1
