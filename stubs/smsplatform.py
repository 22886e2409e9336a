#!/usr/bin/env python3
"""Stand-in for the SMS platform that MWGateway.dll reaches (a server that sends to phones), which
can't be had here. Python 3, standard library only; ./run starts it.

Usage: smsplatform.py PORT ADDRESS...   (one platform behind every address given)
It answers the requests of stubs/MWGateway.c: a line with the payload's length, then the payload,
its fields separated by NUL bytes; the answer is framed the same way, the return code first.
Accounts and recharge cards come from stubs/platform.txt; what changes is kept in memory.
An uplink arrives as a phone's reply would: one text line on the same port,
    cs|vas <account> <from mobile> <to number> <text>
e.g.  echo 'cs 13800000001 13912345678 10657 hello' | nc -q1 127.0.0.1 8018   (answers OK)
"""
import itertools
import os
import socketserver
import sys
import threading
import time

accounts, cards, queues = {}, {}, {}
lock = threading.Lock()
ids = itertools.count(1)


def load():
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "platform.txt")) as f:
        for w in (line.split() for line in f):
            if w and w[0] == "account":
                accounts[w[1]] = {"pwd": w[2], "balance": int(w[3]), "used": int(w[4])}
            elif w and w[0] == "card":
                cards[w[1]] = (w[2], int(w[3]))


def stamp():
    return time.strftime("%Y-%m-%d,%H:%M:%S")


def queue(account, name):
    return queues.setdefault((account, name), [])


def send(account, kind, mobis, count, subport, msg):
    mobiles = mobis.split(",")
    if int(count) != len(mobiles):
        return [-13]
    if not "".join(mobiles).isdigit():
        return [-11]
    valid = [m for m in mobiles if len(m) == 11 and m[0] == "1"]
    if not valid:
        return [-10004]
    if len(msg) > 70 and kind != "long":
        return [-10011]
    cost = len(valid) * max(1, -(-len(msg) // 70))
    acct = accounts[account]
    if acct["balance"] < cost:
        return [-10003]
    acct["balance"] -= cost
    acct["used"] += cost
    msgid = time.strftime("%m%d%H%M%S") + "%06d" % (next(ids) % 1000000)
    queue(account, "report").extend("%s,%s,*,0,DELIVRD" % (stamp(), msgid) for m in valid)
    return [len(valid), msgid, ",".join(valid), ",".join(m for m in mobiles if m not in valid)]


class Handler(socketserver.StreamRequestHandler):
    account = None

    def handle(self):
        for line in iter(self.rfile.readline, b""):
            if not line[:1].isdigit():
                return self.feed(line.decode().rstrip("\r\n").split(None, 4))
            with lock:
                ans = self.answer(*self.rfile.read(int(line)).decode().split("\0"))
            data = "\0".join(map(str, ans)).encode()
            self.wfile.write(b"%d\n" % len(data) + data)

    def answer(self, cmd, *args):
        if cmd == "LOGIN":
            acct = accounts.get(args[0])
            if acct is None or acct["pwd"] != args[1]:
                return [-10001]
            self.account = args[0]
            return [1]
        acct = accounts[self.account]
        if cmd == "BALANCE":
            return [acct["balance"]]
        if cmd == "USED":
            return [acct["used"]]
        if cmd == "CHANGEPWD":
            if args[0] != self.account or args[1] != acct["pwd"]:
                return [-10047]
            acct["pwd"] = args[2]
            return [1]
        if cmd == "RECHARGE":
            card = cards.get(args[0])
            if card is None or card[0] != args[1]:
                return [-10048]
            del cards[args[0]]
            acct["balance"] += card[1]
            return [acct["balance"]]
        if cmd == "SEND":
            return send(self.account, *args)
        if cmd == "FETCH":
            q = queue(self.account, args[0])
            got, q[:500] = q[:500], []
            return [len(got)] + got
        return [-10002]

    def feed(self, w):
        ok = len(w) == 5 and w[0] in ("cs", "vas")
        if ok:
            with lock:
                queue(w[1], w[0]).append("%s,%s,%s,*,%s" % (stamp(), w[2], w[3], w[4]))
        self.wfile.write(b"OK\n" if ok else b"-10002\n")


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    load()
    servers = [Server((ip, int(sys.argv[1])), Handler) for ip in sys.argv[2:]]
    for server in servers[1:]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    servers[0].serve_forever()
