#!/usr/bin/env python3
"""Stand-in for the hotel suppliers' APIs, which can't be reached from here.

One HTTP server on 127.0.0.1:8742. Each supplier answers at its own first path segment (/asa/...,
/dotw/...) from the module of this folder that names that segment in PATH, in that supplier's own format
(read by the adapters in HotelSources/<supplier>). Answers are computed from the request and the inventory of
stubs/inventory.json; credentials are those of stubs/backoffice.json; bookings get generated references
that their cancel accepts once.

Run: python3 stubs/suppliers/server.py
"""
import importlib
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
sys.path.insert(0, HERE)

HANDLERS = {}
for name in sorted(os.listdir(HERE)):
    if name.endswith('.py') and name not in ('server.py', 'common.py'):
        module = importlib.import_module(name[:-3])
        HANDLERS[module.PATH] = module


class Request:
    """What a supplier module gets: method, path, query (first value of each key), queries (every value
    of each key), headers and body."""

    def __init__(self, handler, body):
        parts = urlsplit(handler.path)
        self.method = handler.command
        self.path = parts.path
        self.queries = parse_qs(parts.query, keep_blank_values=True)
        self.query = {k: v[0] for k, v in self.queries.items()}
        self.headers = handler.headers
        self.body = body


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self):
        length = int(self.headers.get('Content-Length') or 0)
        body = self.rfile.read(length).decode('utf-8', 'replace') if length else ''
        segment = self.path.lstrip('/').split('/', 1)[0].split('?', 1)[0].lower()
        module = HANDLERS.get(segment)
        if module is None:
            status, content_type, text = 404, 'text/plain', 'no supplier at /' + segment
        else:
            try:
                status, content_type, text = module.handle(Request(self, body))
            except Exception as error:  # a malformed request answers 500 with the reason
                status, content_type, text = 500, 'text/plain', 'stand-in error: %r' % (error,)
        data = text.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = answer

    def log_message(self, fmt, *args):
        sys.stderr.write('%s %s\n' % (self.log_date_time_string(), fmt % args))


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', 8742), Handler)
    print('supplier stand-ins listening on http://127.0.0.1:8742/ for /' + ', /'.join(sorted(HANDLERS)), flush=True)
    server.serve_forever()
