#!/usr/bin/env python3
"""Stand-in for the vendor's update server, which can't be had here.

The update check (009 UpdateCheck) posts product, product_name, version and, when the product is
licensed, license_md5 to WebInfo.CheckUpdateUrl, and reads the XML reply that XmlUpdate.UpdateVersion
parses. This server answers every such post with the update XML file it is given (read at each
request), and serves the files of the folder it is given (the setup that the reply's <url> names).

    python3 update_server.py --port 8071 --xml update.xml --files folder
"""
import argparse
import os
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("ascii"))
        print("update check:", {key: values[0] for key, values in form.items()}, flush=True)
        if "product" not in form or "version" not in form:
            self.send_error(400, "product and version are required")
            return
        with open(self.server.xml, "rb") as file:
            self.reply(file.read(), "text/xml; charset=utf-8")

    def do_GET(self):
        name = os.path.basename(urllib.parse.urlparse(self.path).path)
        path = os.path.join(self.server.files, name)
        if not name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as file:
            self.reply(file.read(), "application/octet-stream")

    def reply(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8071)
    parser.add_argument("--xml", required=True, help="the update XML file the check is answered with")
    parser.add_argument("--files", default=".", help="the folder whose files are served for download")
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
