#!/usr/bin/env python3
"""Stand-in for the program's server (the startup check and the licence server).

Usage: server.py PORT CURRENT_APP_VERSION [REVOKED_SERIAL ...]
Serves on 127.0.0.1:PORT and prints each request it gets.
  ?action=startup   -> {"currentAppVersion": CURRENT_APP_VERSION,
                        "removeSerial": true only when appSerial is one of REVOKED_SERIAL}
  ?action=activate  -> {"success": false}: a licence server stand-in always refuses.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

port, version, revoked = int(sys.argv[1]), sys.argv[2], set(sys.argv[3:])


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        query = {k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}
        print("request", json.dumps(query), flush=True)
        action = query.get("action")
        if action == "startup":
            answer = {"currentAppVersion": version, "removeSerial": query.get("appSerial") in revoked}
        elif action == "activate":
            answer = {"success": False}
        else:
            self.send_error(404)
            return
        body = json.dumps(answer).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


print("listening on 127.0.0.1:%d" % port, flush=True)
HTTPServer(("127.0.0.1", port), Handler).serve_forever()
