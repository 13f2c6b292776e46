#!/bin/sh
# Stand-in for the desktop's editor: after a moment, appends $EDITOR_APPEND, when set, to the file, and closes.
sleep 1
if [ -n "$EDITOR_APPEND" ]; then
    printf '%s' "$EDITOR_APPEND" >> "$1"
fi
