#!/usr/bin/env python3
"""Stand-in for the product's site, which can't be had here; not the real server.

  server.py [port]   (default 8765, on 127.0.0.1)

GET /upgrade?version=V  the newest zip of stubs/packages (named by version, e.g. 1.0.1.0.zip)
                        above V, as the <upgrade> XML the upgrader reads, with its download URL
                        and MD5 computed from the file; 404 when there is none.
GET /packages/NAME      that zip.
GET /license?code=C     the licence server: it refuses every code.
"""
import hashlib
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PACKAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "packages")


def version(text):
    return tuple(int(p) for p in text.split("."))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/upgrade":
            asked = version(parse_qs(url.query)["version"][0])
            names = [f[:-4] for f in os.listdir(PACKAGES) if f.endswith(".zip")] if os.path.isdir(PACKAGES) else []
            newer = sorted((v for v in names if version(v) > asked), key=version)
            if newer:
                with open(os.path.join(PACKAGES, newer[-1] + ".zip"), "rb") as f:
                    md5 = hashlib.md5(f.read()).hexdigest()
                return self.answer(200, f"<upgrade><Version>{newer[-1]}</Version><Url>http://{self.headers['Host']}"
                                        f"/packages/{newer[-1]}.zip</Url><Md5>{md5}</Md5></upgrade>")
        elif url.path.startswith("/packages/"):
            file = os.path.join(PACKAGES, os.path.basename(url.path))
            if os.path.isfile(file):
                with open(file, "rb") as f:
                    return self.answer(200, f.read(), "application/zip")
        elif url.path == "/license":
            return self.answer(403, "注册码无效")
        self.answer(404, "not found")

    def answer(self, status, body, kind="text/plain; charset=utf-8"):
        data = body if isinstance(body, bytes) else body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Handler).serve_forever()
