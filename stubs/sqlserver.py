#!/usr/bin/env python3
"""Stand-in for SQL Server, the report database's server, which can't be had here.
Python 3, standard library only; ./run starts it.

Usage: sqlserver.py PORT   (listens on 127.0.0.1)
It speaks just enough TDS 7.4 for SqlClient: PRELOGIN (no encryption), LOGIN7 (any login), SQL
batches and RPC sp_executesql. The statements are handed on to an in-memory sqlite3 database that
holds the tables of src/RaldaBex/*.sql; T-SQL's "select top N" becomes sqlite's "limit N".
"""
import glob
import os
import re
import socketserver
import sqlite3
import struct
import sys
import threading

HERE = os.path.dirname(os.path.abspath(__file__))
db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
PACKET = 4096


def us(text, size="<B"):
    data = text.encode("utf-16-le")
    return struct.pack(size, len(data) // 2) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status=0x10, count=0):
    return b"\xfd" + struct.pack("<HHQ", status, 0, count)


def error(text):
    body = struct.pack("<iBB", 50000, 1, 16) + us(text, "<H") + us("sqlserver.py") + us("") + struct.pack("<i", 1)
    return token(0xAA, body) + done(0x02)


def results(sql, params):
    sql = re.sub(r"(?is)^\s*select\s+top\s+(\d+)\s+(.*)$", r"select \2 limit \1", sql)
    try:
        with lock, db:
            cur = db.execute(sql, params)
            rows = cur.fetchall()
    except sqlite3.Error as e:
        return error(str(e))
    if cur.description is None:
        return done(0x10, max(cur.rowcount, 0))
    out = b"\x81" + struct.pack("<H", len(cur.description))
    for col in cur.description:
        out += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + COLLATION + us(col[0])
    for row in rows:
        out += b"\xd1"
        for value in row:
            data = b"" if value is None else str(value).encode("utf-16-le")[:8000]
            out += b"\xff\xff" if value is None else struct.pack("<H", len(data)) + data
    return out + done(0x10, len(rows))


def rpc(data):
    """sp_executesql: its statement, its declarations, then the values of the named parameters."""
    pos = struct.unpack_from("<I", data)[0]
    size = struct.unpack_from("<H", data, pos)[0]
    pos += (4 if size == 0xFFFF else 2 + 2 * size) + 2
    args = []
    while pos < len(data):
        n = data[pos]
        name = data[pos + 1:pos + 1 + 2 * n].decode("utf-16-le")
        pos += 1 + 2 * n + 1
        kind, maxlen = struct.unpack_from("<BH", data, pos)
        if kind not in (0xE7, 0xEF):
            return error("type 0x%02X is not supported" % kind)
        pos += 3 + 5
        if maxlen == 0xFFFF:
            total, value = struct.unpack_from("<Q", data, pos)[0], b""
            pos += 8
            while total != 0xFFFFFFFFFFFFFFFF:
                chunk = struct.unpack_from("<I", data, pos)[0]
                value += data[pos + 4:pos + 4 + chunk]
                pos += 4 + chunk
                if chunk == 0:
                    break
        else:
            total = struct.unpack_from("<H", data, pos)[0]
            value = data[pos + 2:pos + 2 + total]
            pos += 2 + (0 if total == 0xFFFF else total)
        args.append((name, None if total in (0xFFFF, 0xFFFFFFFFFFFFFFFF) else value.decode("utf-16-le")))
    return results(args[0][1], {name.lstrip("@"): value for name, value in args[2:]})


def prelogin():
    options = [(0, bytes([13, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
    head, body, offset = b"", b"", 5 * len(options) + 1
    for kind, value in options:
        head += struct.pack(">BHH", kind, offset + len(body), len(value))
        body += value
    return head + b"\xff" + body


def login():
    ack = token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + us("sqlserver.py") + bytes([13, 0, 0, 0]))
    size = token(0xE3, b"\x04" + us(str(PACKET)) + us(str(PACKET)))
    collation = token(0xE3, b"\x07" + bytes([len(COLLATION)]) + COLLATION + b"\x00")
    return ack + size + collation + done(0)


class Handler(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def handle(self):
        try:
            while True:
                kind, data, status = None, b"", 0
                while not status & 1:
                    kind, status, size = struct.unpack(">BBH", self.read(8)[:4])
                    data += self.read(size - 8)
                if kind == 0x12:
                    self.reply(prelogin())
                elif kind == 0x10:
                    self.reply(login())
                elif kind == 0x01:
                    self.reply(results(data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"), {}))
                elif kind == 0x03:
                    self.reply(rpc(data))
                else:
                    self.reply(done(0x20 if kind == 0x06 else 0))
        except EOFError:
            pass

    def reply(self, data):
        step = PACKET - 8
        for start in range(0, max(len(data), 1), step):
            part = data[start:start + step]
            last = start + step >= len(data)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(part) + 8, 0, 1, 0) + part)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    for schema in glob.glob(os.path.join(HERE, "..", "src", "RaldaBex", "*.sql")):
        with open(schema) as f:
            db.executescript(f.read())
    Server(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
