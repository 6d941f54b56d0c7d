# Builds the program, the stand-ins of stubs/ and the tests into bin/.
all:
	$(MAKE) -C stubs
	dotnet build tests/TpmsIDToPC.Tests/TpmsIDToPC.Tests.csproj

# Needs an X display; the tests list their stand-in devices in a folder of their own.
test: all
	cd bin && mono TpmsIDToPC.Tests.exe

run: all
	cd bin && mono TpmsIDToPC.exe

.PHONY: all test run
