# Stand-in for the lecture video platform's server (logon and REST API) that PanoptoCommon talks
# to. Loopback HTTP only. The logon takes the credentials given on the command line and hands out
# an auth cookie; every REST call without that cookie gets 401. Sessions and uploads are kept in
# memory. The file storage behind an upload target is a real S3 server (moto_server) at --s3: each
# upload gets the target "<s3>/<bucket>/<upload ID>", and finishing an upload (State 1) checks
# that a file arrived under that prefix.
#
#   python3 panopto_server.py --port 8080 --s3 http://127.0.0.1:5000 --user admin --password secret

import argparse
import json
import secrets
import urllib.error
import urllib.parse
import urllib.request
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

AUTH_COOKIE = ".ASPXAUTH"
LOGON = "/Panopto/api/v1/auth/legacyLogin"
REST = "/Panopto/PublicAPI/REST/"
BUCKET = "panopto-uploads"

args = None
cookies = set()
sessions = {}
uploads = {}


def s3(method, path):
    request = urllib.request.Request(args.s3 + path, method=method)
    with urllib.request.urlopen(request) as response:
        return response.read().decode()


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=None, headers=()):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()

    def authorized(self):
        for part in self.headers.get("Cookie", "").split(";"):
            name, _, value = part.strip().partition("=")
            if name == AUTH_COOKIE and value in cookies:
                return True
        return False

    def do_POST(self):
        if self.path == LOGON:
            form = urllib.parse.parse_qs(self.body())
            if form.get("username") == [args.user] and form.get("password") == [args.password]:
                cookie = secrets.token_hex(16)
                cookies.add(cookie)
                return self.reply(200, {}, [("Set-Cookie", f"{AUTH_COOKIE}={cookie}; Path=/; HttpOnly")])
            return self.reply(401, {"Message": "Invalid username or password"})
        if not self.authorized():
            return self.reply(401, {"Message": "Not logged on"})
        item = json.loads(self.body())
        if self.path == REST + "session":
            if not item.get("Name"):
                return self.reply(400, {"Message": "Name is required"})
            item["ID"] = str(uuid.uuid4())
            sessions[item["ID"]] = item
            return self.reply(201, item)
        if self.path == REST + "upload":
            if item.get("SessionID") not in sessions:
                return self.reply(404, {"Message": "No such session"})
            try:
                s3("PUT", "/" + BUCKET)
            except urllib.error.HTTPError as e:
                if e.code != 409:
                    raise
            item["ID"] = str(uuid.uuid4())
            item["UploadTarget"] = f"{args.s3}/{BUCKET}/{item['ID']}"
            item["State"] = 0
            uploads[item["ID"]] = item
            return self.reply(201, item)
        self.reply(404, {"Message": "Unknown endpoint"})

    def do_PUT(self):
        if not self.authorized():
            return self.reply(401, {"Message": "Not logged on"})
        upload = uploads.get(self.path[len(REST + "upload/"):]) if self.path.startswith(REST + "upload/") else None
        if upload is None:
            return self.reply(404, {"Message": "No such upload"})
        item = json.loads(self.body())
        if item.get("State") == 1:
            listing = s3("GET", f"/{BUCKET}?list-type=2&prefix={upload['ID']}/")
            if "<Key>" not in listing:
                return self.reply(400, {"Message": "No file was uploaded to the target"})
        upload["State"] = item.get("State", upload["State"])
        self.reply(200, upload)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--s3", required=True)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    args = parser.parse_args()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
