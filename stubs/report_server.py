"""Stand-in for the service's error and problem report endpoint (the engine's box_report_error_url):
RalleLin's "report a problem" form and its queued exception reports POST plain text there, and only a
reply of "done" counts as sent. Each POSTed body is stored as a file in the reports folder.

    python3 report_server.py [--port 8123] [--dir FOLDER]

FOLDER defaults to $BELRATEC_REPORTS_DIR, else ./reports. It listens on 127.0.0.1 only.
"""
import argparse, http.server, os, time


class ReportHandler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        with open(os.path.join(self.server.folder, "report-%d.txt" % time.time_ns()), "wb") as f:
            f.write(body)
        self.answer(200, b"done")

    def do_GET(self):
        self.answer(404, b"not found")

    def answer(self, code, text):
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        self.wfile.write(text)


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Stores each POSTed report in a file and answers done.")
    parser.add_argument("--port", type=int, default=8123)
    parser.add_argument("--dir", default=os.environ.get("BELRATEC_REPORTS_DIR", "reports"))
    args = parser.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), ReportHandler)
    server.folder = args.dir
    print("storing reports in %s, listening on http://127.0.0.1:%d" % (os.path.abspath(args.dir), args.port), flush=True)
    server.serve_forever()
