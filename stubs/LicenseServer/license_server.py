#!/usr/bin/env python3
# Stand-in for Coral's licence server (Constants.LICENSE_URL; CORAL_LICENSE_URL points it at this machine).
# It refuses every request: each POST (a trial registration or a licence request) is printed and answered
# with an empty reply, so no trial is registered and no licence is issued.
import os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit


class Refuse(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8')
        print('POST %s\n%s\n(refused)' % (self.path, body), flush=True)
        self.send_response(200)
        self.send_header('Content-Length', '0')
        self.end_headers()


url = urlsplit(os.environ.get('CORAL_LICENSE_URL', 'http://127.0.0.1:5791/coral2/'))
HTTPServer((url.hostname, url.port), Refuse).serve_forever()
