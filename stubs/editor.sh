#!/bin/sh
# Stand-in for the desktop's editor: edits the file it is given as a user would. It takes a moment,
# appends the text of EDITOR_APPEND when that is set, and closes.
sleep 1
if [ -n "$EDITOR_APPEND" ]; then
    printf '%s' "$EDITOR_APPEND" >> "$1"
fi
