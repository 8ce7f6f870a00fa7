# Stand-in for the signals web service that CopyMT's four-argument send calls.
# python3 stubs/signals_server.py PORT FILE: listens on 127.0.0.1:PORT; GET /Comments/Setdata
# appends title, content1, content2 and content3 as one tab-separated line to FILE.
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/Comments/Setdata":
            self.send_error(404)
            return
        query = parse_qs(url.query, keep_blank_values=True)
        line = "\t".join(query.get(k, [""])[0] for k in ("title", "content1", "content2", "content3"))
        with open(sys.argv[2], "a") as f:
            f.write(line + "\n")
        body = line.encode()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
