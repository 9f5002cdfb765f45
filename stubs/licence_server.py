#!/usr/bin/env python3
"""Stand-in for the vendor's licence servers (download.php on updates.vendor.example, and
subscription.vendor.example, which also signs the user in). They are licence servers, so it
always refuses: every request, CONNECT included, gets 403, and its request line is printed.
Usage: python3 stubs/licence_server.py PORT; the library reaches it as its proxy at 127.0.0.1:PORT."""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Refuse(BaseHTTPRequestHandler):
    def __getattr__(self, name):
        if name.startswith("do_"):
            return self.refuse
        raise AttributeError(name)

    def refuse(self):
        print(self.requestline, flush=True)
        self.send_response(403)
        self.send_header("Content-Length", "0")
        self.send_header("Connection", "close")
        self.end_headers()
        self.close_connection = True

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
