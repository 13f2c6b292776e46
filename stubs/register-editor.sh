#!/bin/sh
# Registers stubs/editor.sh as the "open" command for .txt files in the Mono registry that
# Registry.ClassesRoot reads, as the desktop's file association does on Windows.
root=${MONO_REGISTRY_PATH:-/etc/mono/registry}/ClassesRoot
editor=$(cd "$(dirname "$0")" && pwd)/editor.sh
mkdir -p "$root/.txt" "$root/txtfile/shell/open/command"
printf '<values>\n<value name="" type="string">txtfile</value>\n</values>\n' > "$root/.txt/values.xml"
printf '<values>\n<value name="" type="string">/bin/sh &quot;%s&quot; &quot;%%1&quot;</value>\n</values>\n' "$editor" \
    > "$root/txtfile/shell/open/command/values.xml"
