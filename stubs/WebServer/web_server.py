#!/usr/bin/env python3
"""Stand-in for the vendor's web servers, which can't be had here.

The programs' settings point these addresses at this server (WebInfo.Site and the installer's
download sites in the .exe.config files):
- the update check (UpdateCheck) posts product and version: the answer is the update XML file
  this server is given (what XmlUpdate.UpdateVersion parses);
- downloads (the setup the update offers, the installer's AI and translation model archives) are
  the files of the folder it is given, named after the request's query (?onnx) or, without one,
  after the last part of its path;
- the demo assets list (download_demo) is that folder's demo-assets.txt, one "path;version;brand"
  line per pack; a pack request (redirect=<site>/<path>) gets the file named after the path;
- the demo subscription check answers with no active date: no subscription is ever paid;
- the licence server always refuses an activation;
- a support request (SupportRequest, ?bug_report=1) uploads its report archive, which is kept in
  that folder under its own name.

    python3 web_server.py --port 8071 --xml update.xml --files folder
"""
import argparse
import email
import email.policy
import os
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length)
        if "bug_report" in urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query):
            self.save_upload(body)
            return
        form = {k: v[0] for k, v in urllib.parse.parse_qs(body.decode("ascii")).items()}
        print("post:", self.path, {k: v for k, v in form.items() if k != "license_key"}, flush=True)
        if "license_key" in form:
            self.send_error(403, "license refused")
        elif "check_subscription" in form:
            self.reply(b"", "text/plain")
        elif "download_demo" in form:
            self.send_file("demo-assets.txt", b"")
        elif "redirect" in form:
            self.send_file(os.path.basename(urllib.parse.urlparse(form["redirect"]).path))
        elif "product" in form and "version" in form:
            with open(self.server.xml, "rb") as file:
                self.reply(file.read(), "text/xml; charset=utf-8")
        else:
            self.send_error(400, "unknown request")

    def save_upload(self, body):
        head = ("Content-Type: " + self.headers.get("Content-Type", "") + "\r\n\r\n").encode("ascii")
        message = email.message_from_bytes(head + body, policy=email.policy.HTTP)
        files = [part for part in message.iter_parts() if part.get_filename()] if message.is_multipart() else []
        for part in files:
            name = os.path.basename(part.get_filename().replace("\\", "/"))
            with open(os.path.join(self.server.files, name), "wb") as file:
                file.write(part.get_payload(decode=True))
            print("upload:", name, flush=True)
        if files:
            self.reply(b"received", "text/plain")
        else:
            self.send_error(400, "no file")

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        self.send_file(urllib.parse.unquote(url.query) or os.path.basename(url.path))

    def send_file(self, name, missing=None):
        path = os.path.join(self.server.files, os.path.basename(name))
        if name and os.path.isfile(path):
            with open(path, "rb") as file:
                self.reply(file.read(), "application/octet-stream")
        elif missing is not None:
            self.reply(missing, "text/plain")
        else:
            self.send_error(404)

    def reply(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8071)
    parser.add_argument("--xml", default="update.xml", help="the update XML file the check is answered with")
    parser.add_argument("--files", default=".", help="the folder whose files are served")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.xml, server.files = args.xml, args.files
    print("listening on", server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        sys.exit(0)


if __name__ == "__main__":
    main()
