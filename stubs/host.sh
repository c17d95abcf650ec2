#!/bin/sh
# Stand-in for the Windows Script Host (cscript.exe, wscript.exe) and the Windows shell (cmd.exe),
# which this machine lacks: cscript.exe, wscript.exe and cmd.exe are links to this file. It prints
# the name it was called by, its arguments and the text of each .vbs file among them.
echo "$(basename "$0") $*"
for sArg in "$@"; do
    case "$sArg" in
        *.vbs) cat "$sArg" ;;
    esac
done
