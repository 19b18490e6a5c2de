#!/usr/bin/env python3
"""Stand-in for MapManager's update server and map server, which can't be had here.

Usage: python3 stubs/mapserver.py MAPDIR [--port N] [--update FILE]
Listens on 127.0.0.1 and answers by the request's path, in proxy form or origin form:
/mappack/MapPack.txt the update info, /Maps.txt one '"name" size crc' line per file
under MAPDIR, /banor/csgo.zip a zip of MAPDIR, /mappack/MapManager_2.0.exe FILE.
"""
import argparse
import http.server
import io
import os
import urllib.parse
import zipfile
import zlib


def mapFiles(mapDir):
    for folder, _, names in sorted(os.walk(mapDir)):
        for name in sorted(names):
            yield os.path.join(folder, name)


def mapList(mapDir):
    lines = []
    for path in mapFiles(mapDir):
        with open(path, "rb") as f:
            crc = zlib.crc32(f.read())
        name = os.path.splitext(os.path.basename(path))[0]
        lines.append('"%s" %d %08x' % (name, os.path.getsize(path), crc))
    return "\r\n".join(lines).encode()


def mapZip(mapDir):
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as zf:
        for path in mapFiles(mapDir):
            zf.write(path, os.path.relpath(path, mapDir))
    return data.getvalue()


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("mapdir")
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--update")
    args = parser.parse_args()
    own = "http://127.0.0.1:%d" % args.port

    class Handler(http.server.BaseHTTPRequestHandler):
        def do_GET(self):
            path = urllib.parse.urlsplit(self.path).path
            body = None
            if path == "/mappack/MapPack.txt":
                body = ("Version=2.0\r\nMapZip=%s/banor/csgo.zip\r\nDownload=%s/mappack/MapManager_2.0.exe"
                        % (own, own)).encode()
            elif path == "/Maps.txt":
                body = mapList(args.mapdir)
            elif path == "/banor/csgo.zip":
                body = mapZip(args.mapdir)
            elif path == "/mappack/MapManager_2.0.exe" and args.update:
                with open(args.update, "rb") as f:
                    body = f.read()
            if body is None:
                self.send_response(404)
                body = b"Not found"
            else:
                self.send_response(200)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

    http.server.HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
