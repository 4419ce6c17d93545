# Builds AmicEditor.exe with Mono, runs its NUnit tests and installs it with its data.
MCS = mcs
PKGS = -pkg:gtk-sharp-2.0 -pkg:glade-sharp-2.0 -r:Mono.Posix -r:System.Xml
GLADE = $(wildcard src/*.glade)
DESTDIR =
BINDIR = /usr/bin
DATADIR = /usr/share/selteria-amic
CONFDIR = /etc/selteria-amic

all: build/AmicEditor.exe

build/AmicEditor.exe: $(wildcard src/*.cs) $(GLADE)
	mkdir -p build
	$(MCS) -out:$@ $(PKGS) $(foreach g,$(GLADE),-resource:$(g),$(notdir $(g))) $(wildcard src/*.cs)

build/AmicEditor.Tests.dll: build/AmicEditor.exe $(wildcard tests/*.cs)
	$(MCS) -target:library -out:$@ $(PKGS) -pkg:nunit -r:build/AmicEditor.exe $(wildcard tests/*.cs)

check: build/AmicEditor.Tests.dll
	xvfb-run -a nunit-console -nologo -noshadow -nothread build/AmicEditor.Tests.dll -xml=build/TestResult.xml

install: build/AmicEditor.exe
	install -d $(DESTDIR)$(BINDIR) $(DESTDIR)$(CONFDIR) $(DESTDIR)$(DATADIR)/img $(DESTDIR)$(DATADIR)/audio
	install -m 644 build/AmicEditor.exe $(DESTDIR)$(DATADIR)
	cp -rn data/gallery data/themes data/default data/rsrc $(DESTDIR)$(DATADIR)
	install -m 644 data/amic.conf $(DESTDIR)$(CONFDIR)
	printf '#!/bin/sh\ncd $(DATADIR) && exec mono AmicEditor.exe "$$@"\n' > $(DESTDIR)$(BINDIR)/amic-editor
	chmod 755 $(DESTDIR)$(BINDIR)/amic-editor

clean:
	rm -rf build

.PHONY: all check install clean
