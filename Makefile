# Builds both programs, the stand-ins in stubs/ and the tests; `make test` also runs the tests.
ROOT := $(CURDIR)
NATIVE := $(ROOT)/stubs/native/bin
export MONO_IOMAP := all

export PATH := $(ROOT)/stubs/HostTools/path:$(PATH)

.PHONY: all build native test
all: build

native:
	mkdir -p $(NATIVE)
	gcc -shared -fPIC -O2 -o $(NATIVE)/libptyshim.so stubs/native/ptyshim.c -ldl
	gcc -shared -fPIC -O2 -o $(NATIVE)/libuser32stub.so stubs/native/user32.c

build: native
	dotnet build FlashMe.sl* -c Debug
	cp $(NATIVE)/libuser32stub.so 001_FlashMe/bin/Debug/

test: build
	LD_LIBRARY_PATH=$(NATIVE) LD_PRELOAD=$(NATIVE)/libptyshim.so xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests/FlashMe.Tests/FlashMe.Tests.csproj --no-build -c Debug --logger "console;verbosity=normal"
