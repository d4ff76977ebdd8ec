#!/bin/sh
# Stand-in for a product program that LaunchProduct starts. It writes the name it was started
# under and its arguments to launched.txt beside it, so a run shows what was launched.
printf '%s %s\n' "$(basename "$0")" "$*" >> "$(dirname "$0")/launched.txt"
