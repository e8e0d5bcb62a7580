#!/usr/bin/env python3
"""Stand-in for the web admin portal (the sync and licence server), which can't be had here.

    python3 stubs/admin_portal.py PORT FOLDER

Listens on 127.0.0.1:PORT. POST /api/sync keeps the posted JSON as FOLDER/<deviceId>.json, the
portal's mirror of that installation, and answers with that deviceId and "licenseStatus":
"Revoked" where the device id is a line of FOLDER/revoked, else "Active". POST
/api/license/redeem always refuses: a licence server's stand-in never activates a key.
Anything else answers 404. Python 3's standard library only.
"""
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FOLDER = "."


def revoked_ids():
    path = os.path.join(FOLDER, "revoked")
    if not os.path.exists(path):
        return set()
    with open(path, encoding="utf-8") as f:
        return {line.strip() for line in f if line.strip()}


class Portal(BaseHTTPRequestHandler):
    def answer(self, status, obj):
        body = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        try:
            payload = json.loads(self.rfile.read(length).decode("utf-8-sig") or "{}")
        except ValueError:
            return self.answer(400, {"error": "The body is not JSON."})

        if self.path == "/api/sync":
            device_id = str(payload.get("deviceId") or "")
            if not re.fullmatch(r"[A-Za-z0-9._-]+", device_id):
                return self.answer(400, {"error": "deviceId is missing or not a plain name."})
            with open(os.path.join(FOLDER, device_id + ".json"), "w", encoding="utf-8") as f:
                json.dump(payload, f, ensure_ascii=False, indent=1)
            status = "Revoked" if device_id in revoked_ids() else "Active"
            return self.answer(200, {"success": True, "deviceId": device_id, "licenseStatus": status})

        if self.path == "/api/license/redeem":
            return self.answer(200, {"success": False,
                                     "error": "This portal stand-in activates no license key."})

        self.answer(404, {"error": "Not found"})

    def do_GET(self):
        self.answer(404, {"error": "Not found"})


def main():
    global FOLDER
    if len(sys.argv) != 3:
        sys.exit("usage: admin_portal.py PORT FOLDER")
    FOLDER = sys.argv[2]
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Portal).serve_forever()


if __name__ == "__main__":
    main()
