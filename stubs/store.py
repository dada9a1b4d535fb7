#!/usr/bin/env python3
"""Stand-in for the store's web server (its PHP pages), which can't be had here.

Usage: store.py PORT DATA_DIR. Listens on 127.0.0.1:PORT and works over DATA_DIR:
  GET  /success-vip/reg.txt             the registrations (DATA_DIR/reg.txt, a JSON array)
  GET  /database.php?get=store&array=X  the record DATA_DIR/X.json (App: version, link)
  GET  /success-vip/confirmator.php?uuid=U&confirmed=C
                                        a page whose form posts uuid and confirmed back
  POST /success-vip/confirmator.php     marks purchase U seen and keeps whether it was confirmed
  GET  /NAME                            any other file of DATA_DIR, as it is
"""
import html, json, os, sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

PORT, DATA = int(sys.argv[1]), sys.argv[2]
REG = os.path.join(DATA, "reg.txt")


def registrations():
    with open(REG, encoding="utf-8") as f:
        return json.load(f)


class Store(BaseHTTPRequestHandler):
    def answer(self, status, body, kind="text/html; charset=utf-8"):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def purchase(self, query):
        uuid = query.get("uuid", [""])[0]
        items = registrations()
        found = [item for item in items if item["uuid"] == uuid]
        if not found:
            self.answer(404, b"Compra desconocida")
        return items, found

    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        if url.path == "/success-vip/reg.txt":
            return self.answer(200, open(REG, "rb").read(), "text/plain; charset=utf-8")
        if url.path == "/database.php":
            name = os.path.basename(query.get("array", [""])[0]) + ".json"
            url = urlsplit("/" + name)
        if url.path == "/success-vip/confirmator.php":
            items, found = self.purchase(query)
            if found:
                fields = "".join('<input type="hidden" name="%s" value="%s">' % (k, html.escape(query.get(k, [""])[0]))
                                 for k in ("uuid", "confirmed"))
                page = '<html><body><form method="post" action="confirmator.php">%s</form></body></html>' % fields
                self.answer(200, page.encode())
            return
        path = os.path.join(DATA, os.path.basename(url.path))
        if not os.path.isfile(path):
            return self.answer(404, b"No encontrado")
        self.answer(200, open(path, "rb").read(), "application/octet-stream")

    def do_POST(self):
        if urlsplit(self.path).path != "/success-vip/confirmator.php":
            return self.answer(404, b"No encontrado")
        length = int(self.headers.get("Content-Length", 0))
        query = parse_qs(self.rfile.read(length).decode())
        items, found = self.purchase(query)
        if found:
            found[0]["seen"] = True
            found[0]["confirmed"] = query.get("confirmed", ["0"])[0] == "1"
            with open(REG, "w", encoding="utf-8") as f:
                json.dump(items, f, indent=1)
            self.answer(200, b"OK")


HTTPServer(("127.0.0.1", PORT), Store).serve_forever()
