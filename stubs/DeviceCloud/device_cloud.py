#!/usr/bin/env python3
"""Stand-in for the iFentetor web service, which cannot be had here.

POST /ws/DeviceCore with Basic credentials registers the device named in the body's
devConnectwareId: 201 with <result><location>DeviceCore/...</location></result>, 400 for a device
already registered, 401 (with a Basic challenge, as a client sending credentials only when asked
expects) for a request without credentials or for an unknown user or wrong password, 404 for any
other path. It serves http, and https when given a certificate and its key.

  device_cloud.py --http PORT [--https PORT --cert cert.pem --key key.pem] --user NAME:PASSWORD ...
"""
import argparse
import base64
import re
import ssl
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

registered = set()
lock = threading.Lock()


class DeviceCore(BaseHTTPRequestHandler):
    users = {}

    def answer(self, status, body, challenge=False):
        data = body.encode()
        self.send_response(status)
        if challenge:
            self.send_header("WWW-Authenticate", 'Basic realm="iFentetor"')
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace")
        if self.path.strip() != "/ws/DeviceCore":
            return self.answer(404, "<result><error>Not Found</error></result>")
        auth = self.headers.get("Authorization", "")
        user, _, password = (base64.b64decode(auth[6:]).decode("utf-8", "replace")
                             if auth.startswith("Basic ") else "").partition(":")
        if self.users.get(user) != password or not user:
            return self.answer(401, "<result><error>Unauthorized</error></result>", challenge=True)
        found = re.search(r"<devConnectwareId>\s*([^<]*?)\s*</devConnectwareId>", body)
        if not found:
            return self.answer(400, "<result><error>devConnectwareId missing</error></result>")
        device = found.group(1).upper()
        with lock:
            if device in registered:
                return self.answer(400, "<result><error>Device already registered: %s</error></result>" % device)
            registered.add(device)
        print("registered %s to %s" % (device, user), flush=True)
        self.answer(201, "<result><location>DeviceCore/0/%s</location></result>" % device)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--http", type=int, required=True)
    parser.add_argument("--https", type=int)
    parser.add_argument("--cert")
    parser.add_argument("--key")
    parser.add_argument("--user", action="append", default=[])
    args = parser.parse_args()
    DeviceCore.users = dict(u.split(":", 1) for u in args.user)
    servers = [ThreadingHTTPServer(("127.0.0.1", args.http), DeviceCore)]
    if args.https:
        secure = ThreadingHTTPServer(("127.0.0.1", args.https), DeviceCore)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
        secure.socket = context.wrap_socket(secure.socket, server_side=True)
        servers.append(secure)
    for server in servers[1:]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("DeviceCore on http %d%s" % (args.http, ", https %d" % args.https if args.https else ""), flush=True)
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
