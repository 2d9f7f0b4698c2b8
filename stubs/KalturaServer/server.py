#!/usr/bin/env python3
"""Stand-in for the Kaltura video platform's server, as the stand-in client (stubs/KalturaClient)
talks to it: a loopback HTTPS server with a self-signed certificate made at start by openssl.

POST /api_v3/service/<service>/action/<action>?params=<JSON>, body = file bytes (uploads only).
Every call must carry a session ("ks") signed with the admin secret for this partner id. Replies are
JSON; errors are a non-2xx status with {"code", "message"}. Upload tokens, media entries and their
bytes are kept in memory; once an entry has a token attached and that token's upload is closed, the
bytes are written to <store>/<entryId>.bin and the entry to <store>/<entryId>.json.

usage: server.py --port N --partner-id N --admin-secret S --store DIR [--user LOGIN:PASSWORD ...]
"""
import argparse
import base64
import hashlib
import hmac
import json
import os
import shutil
import ssl
import subprocess
import tempfile
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse


class ApiError(Exception):
    def __init__(self, status, code, message):
        super().__init__(message)
        self.status, self.code, self.message = status, code, message


def make_session(fields):
    payload = base64.b64encode(json.dumps(fields).encode()).decode()
    sig = hmac.new(args.admin_secret.encode(), payload.encode(), hashlib.sha256).hexdigest()
    return payload + "." + sig


def check_session(ks):
    payload, _, sig = (ks or "").partition(".")
    good = hmac.new(args.admin_secret.encode(), payload.encode(), hashlib.sha256).hexdigest()
    if not hmac.compare_digest(sig, good):
        raise ApiError(401, "INVALID_KS", "Invalid KS signature")
    fields = json.loads(base64.b64decode(payload))
    if fields.get("partnerId") != args.partner_id:
        raise ApiError(401, "INVALID_KS", "KS is for another partner")
    if fields.get("expiry", 0) < time.time():
        raise ApiError(401, "EXPIRED_KS", "KS has expired")


lock = threading.Lock()
tokens = {}   # id -> {"id", "fileName", "fileSize", "status", "data": bytearray}
entries = {}  # id -> {"id", "name", "mediaType", "token"}


def public(record):
    return {k: v for k, v in record.items() if k != "data"}


def store_if_ready(entry):
    token = tokens.get(entry.get("token"))
    if token and token["status"] == "CLOSED":
        with open(os.path.join(args.store, entry["id"] + ".bin"), "wb") as f:
            f.write(token["data"])
        with open(os.path.join(args.store, entry["id"] + ".json"), "w") as f:
            json.dump(entry, f)


def login_by_login_id(p, body):
    if p.get("partnerId") != args.partner_id:
        raise ApiError(400, "INVALID_PARTNER_ID", "Unknown partner id %s" % p.get("partnerId"))
    if p.get("loginId") not in users:
        raise ApiError(400, "LOGIN_DATA_NOT_FOUND", "Login id not found")
    if users[p["loginId"]] != p.get("password"):
        raise ApiError(400, "USER_WRONG_PASSWORD", "Wrong password supplied")
    return make_session({"partnerId": args.partner_id, "userId": p["loginId"], "type": "USER",
                         "expiry": int(time.time()) + 86400, "nonce": uuid.uuid4().hex})


def upload_token_add(p, body):
    given = p.get("uploadToken") or {}
    token = {"id": uuid.uuid4().hex, "fileName": given.get("fileName"), "fileSize": given.get("fileSize"),
             "status": "PENDING", "data": bytearray()}
    tokens[token["id"]] = token
    return public(token)


def upload_token_upload(p, body):
    token = tokens.get(p.get("uploadTokenId"))
    if token is None:
        raise ApiError(404, "UPLOAD_TOKEN_NOT_FOUND", "Upload token not found")
    if token["status"] == "CLOSED":
        raise ApiError(400, "UPLOAD_TOKEN_CLOSED", "Upload token is closed")
    at = p.get("resumeAt", -1)
    if at is not None and at >= 0:
        data = token["data"]
        data.extend(b"\0" * max(0, at + len(body) - len(data)))
        data[at:at + len(body)] = body
    elif p.get("resume"):
        token["data"].extend(body)
    else:
        token["data"] = bytearray(body)
    token["status"] = "CLOSED" if p.get("finalChunk") else "PARTIAL_UPLOAD"
    for entry in entries.values():
        if entry["token"] == token["id"]:
            store_if_ready(entry)
    return public(token)


def media_add(p, body):
    given = p.get("entry") or {}
    entry = {"id": "0_" + uuid.uuid4().hex[:8], "name": given.get("name"),
             "mediaType": given.get("mediaType"), "token": None}
    entries[entry["id"]] = entry
    return entry


def media_add_content(p, body):
    entry = entries.get(p.get("entryId"))
    if entry is None:
        raise ApiError(404, "ENTRY_ID_NOT_FOUND", "Entry id not found")
    token_id = (p.get("resource") or {}).get("token")
    if token_id not in tokens:
        raise ApiError(404, "UPLOAD_TOKEN_NOT_FOUND", "Upload token not found")
    entry["token"] = token_id
    store_if_ready(entry)
    return entry


ACTIONS = {
    ("user", "loginByLoginId"): login_by_login_id,
    ("uploadtoken", "add"): upload_token_add,
    ("uploadtoken", "upload"): upload_token_upload,
    ("media", "add"): media_add,
    ("media", "addContent"): media_add_content,
}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        url = urlparse(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        parts = url.path.strip("/").split("/")
        try:
            if len(parts) != 5 or parts[0] != "api_v3" or parts[1] != "service" or parts[3] != "action":
                raise ApiError(404, "SERVICE_FORBIDDEN", "Unknown path " + url.path)
            action = ACTIONS.get((parts[2], parts[4]))
            if action is None:
                raise ApiError(404, "SERVICE_FORBIDDEN", "Unknown action %s.%s" % (parts[2], parts[4]))
            p = json.loads(parse_qs(url.query).get("params", ["{}"])[0])
            with lock:
                check_session(p.get("ks"))
                status, result = 200, action(p, body)
        except ApiError as e:
            status, result = e.status, {"code": e.code, "message": e.message}
        except Exception as e:
            status, result = 400, {"code": "INTERNAL_SERVER_ERROR", "message": repr(e)}
        data = json.dumps(result).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    global args, users
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--partner-id", type=int, required=True)
    parser.add_argument("--admin-secret", required=True)
    parser.add_argument("--store", required=True)
    parser.add_argument("--user", action="append", default=[])
    args = parser.parse_args()
    users = dict(u.split(":", 1) for u in args.user)
    os.makedirs(args.store, exist_ok=True)
    certdir = tempfile.mkdtemp(prefix="kaltura-cert-")
    cert, key = os.path.join(certdir, "cert.pem"), os.path.join(certdir, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "ec", "-pkeyopt", "ec_paramgen_curve:prime256v1",
                    "-nodes", "-days", "1", "-subj", "/CN=127.0.0.1", "-keyout", key, "-out", cert],
                   check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    shutil.rmtree(certdir)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    # The handshake runs in each request's thread, so a silent connection does not hold up accept.
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    server.serve_forever()


if __name__ == "__main__":
    main()
