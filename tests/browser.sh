#!/bin/sh
# The browser for the tests (BROWSER, set by run.sh): notes what xdg-open hands it.
echo "$1" >> "${TMPDIR:-/tmp}/screencast-tests/opened.txt"
