#!/usr/bin/env python3
"""Stand-in for the Inventory update server, a plain HTTP file server: start it before the installer.

It packs app/ into <ZipPrefix><version><Format>, the version being the first line of
version.txt (which stays out of the archive), then serves this folder on localhost at
the port of Host_port. Both settings come from the WPF program's appsettings.json.
"""
import functools
import http.server
import json
import os
import zipfile
from urllib.parse import urlparse

here = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(here, '..', '..', 'src', 'Installer.Wpf', 'appsettings.json')) as f:
    settings = json.load(f)
with open(os.path.join(here, settings['FileControlVersion'])) as f:
    version = f.readline().strip()

app = os.path.join(here, 'app')
with zipfile.ZipFile(os.path.join(here, settings['ZipPrefix'] + version + settings['Format']), 'w') as archive:
    for root, _, files in os.walk(app):
        for name in files:
            archive.write(os.path.join(root, name), os.path.relpath(os.path.join(root, name), app))

port = urlparse(settings['Host_port']).port
print(f'Serving version {version} at http://localhost:{port}/')
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=here)
http.server.ThreadingHTTPServer(('localhost', port), handler).serve_forever()
