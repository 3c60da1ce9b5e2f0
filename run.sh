#!/bin/bash
# Builds everything, runs the tests, or starts one program with the stand-ins of stubs/.
#   ./run.sh build         builds the solution and the user32/kernel32 stand-ins
#   ./run.sh test          builds, then runs the tests
#   ./run.sh 002|003|004   builds, then starts that program with the Skype client stand-in,
#                          which takes its commands from this terminal
# Without a $DISPLAY, Xvfb gives one. SKYPE_STANDIN_PORT sets the stand-in's port (33033).
set -e
cd "$(dirname "$0")"
export SKYPE_STANDIN_PORT=${SKYPE_STANDIN_PORT:-33033}
export LD_LIBRARY_PATH=$PWD/stubs/user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
make -s -C stubs/user32
dotnet build ZaldeNo.Skype.slnx -nologo -v q
case "$1" in
    build) exit 0 ;;
    test) ;;
    002) program=ZaldeNo.Skype.CallSampleJS/bin/Debug/net48/ZaldeNo.Skype.CallSampleJS.exe ;;
    003) program=ZaldeNo.Skype.ChatSampleJS/bin/Debug/net48/ZaldeNo.Skype.ChatSampleJS.exe ;;
    004) program=ZaldeNo.Skype.ConsoleServerSampleJS/bin/Debug/net48/ZaldeNo.Skype.ConsoleServerSampleJS.exe ;;
    *) echo "usage: $0 build|test|002|003|004" >&2; exit 2 ;;
esac

if [ -z "$DISPLAY" ]; then
    coproc XVFB { exec Xvfb -displayfd 1 -screen 0 1024x768x24 2>/dev/null; }
    read -r number <&"${XVFB[0]}"
    export DISPLAY=:$number
    trap 'kill $XVFB_PID' EXIT
fi

if [ "$1" = test ]; then
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
        tests/bin/Debug/net48/ZaldeNo.Skype.Tests.dll -parallel none
else
    mono stubs/SkypeStandIn/bin/Debug/net48/SkypeStandIn.exe <&0 &
    standin=$!
    trap 'kill $standin ${XVFB_PID:-}' EXIT
    until (exec 3<>/dev/tcp/127.0.0.1/$SKYPE_STANDIN_PORT) 2>/dev/null; do sleep 0.2; done
    mono "$program"
fi
