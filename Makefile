all:
	dotnet build src
	dotnet build stubs
	gcc -shared -fPIC -o stubs/bin/libadvapi32.so stubs/advapi32.c

test: all
	bash tests/run
