#!/usr/bin/env python3
# Stand-in for the HTTP label scales: 百伦斯AI (objtraffic_blsai: port 2405, POST /table/goods and
# /table/extra_text, CSV with a comma-separated header line) and 融讯 (objtraffic_rx: port 11071,
# POST /plu/send, JSON {"plulist": [...]}).
#   python3 scale_http.py DIR IP [IP ...]
# Each IP (use 127.0.0.x addresses) is a scale listening on both ports; other addresses are scales
# that are off. Each request body is appended to DIR/IP_PORT_PATH.txt (PATH with "/" as "_").
# A CSV whose rows do not have the header's number of fields, or JSON without a "plulist" list,
# is answered with 400; else 200 and the number of rows taken.
import json, os, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DIR = sys.argv[1]


class Scale(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        ip, port = self.connection.getsockname()[:2]
        with open(os.path.join(DIR, "%s_%d%s.txt" % (ip, port, self.path.replace("/", "_"))), "ab") as f:
            f.write(body)
        text = body.decode("utf-8")
        try:
            if port == 2405:
                lines = [l for l in text.splitlines() if l.strip()]
                width = len(lines[0].split(","))
                bad = [l for l in lines[1:] if len(l.split(",")) != width]
                if bad:
                    raise ValueError("%d rows without %d fields" % (len(bad), width))
                count = len(lines) - 1
            else:
                count = len(json.loads(text)["plulist"])
            self.answer(200, {"code": 0, "count": count})
        except Exception as e:
            self.answer(400, {"code": 1, "message": str(e)})

    def answer(self, status, obj):
        data = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json;charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


for ip in sys.argv[2:]:
    for port in (2405, 11071):
        server = ThreadingHTTPServer((ip, port), Scale)
        threading.Thread(target=server.serve_forever, daemon=True).start()
print("scales on", " ".join(sys.argv[2:]), flush=True)
threading.Event().wait()
