#!/usr/bin/env python3
"""Stand-in for the page's web application: stores each file POSTed to it as multipart/form-data
under its own name in FOLDER, and serves FOLDER's files on GET.
Usage: python3 stubs/fileserver.py PORT FOLDER"""
import email, email.policy, functools, os, sys
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"]))
        head = b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n"
        for part in email.message_from_bytes(head + body, policy=email.policy.HTTP).iter_parts():
            with open(os.path.join(self.directory, os.path.basename(part.get_filename())), "wb") as f:
                f.write(part.get_payload(decode=True))
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()


port, folder = int(sys.argv[1]), sys.argv[2]
server = ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
print(f"Serving {folder} at http://127.0.0.1:{port}/", flush=True)
server.serve_forever()
