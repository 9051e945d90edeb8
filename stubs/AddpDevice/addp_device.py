#!/usr/bin/env python3
"""Stand-in for network devices on the LAN, which cannot be had here.

Plays every device listed in a devices file (one line a device, see devices.txt) in the discovery
protocol the Device Discovery add-in speaks: it joins 224.0.5.128:2362 and answers each request
addressed to a device's MAC or to ff:ff:ff:ff:ff:ff, from a socket of its own to the sender.

  header   cookie (4, "DVKT" or "DIGI"), message type (2), payload length (2)
  payload  requests: discovery 1 (MAC [, options]), static IP 3 (ip, mask, gateway, MAC, password),
           DHCP 7 (mode, MAC, password), reboot 5 (MAC, password); a password is its length (1)
           and its bytes, then, from a challenge device's client, the version (code 0x14) and
           vendor GUID (code 0x15) options.
           answers: options, each a code (1), a length (1) and the value.

A plain device takes its password as it is; a challenge device takes only the MD5 digest of its
current challenge, the password, the operation and the MAC. It draws a new challenge at each
discovery request addressed to its MAC (the client's challenge request) and once an operation has
gone through. Settings changed by an operation show at the next discovery.
"""
import hashlib
import os
import socket
import struct
import sys

GROUP, PORT = "224.0.5.128", 2362
BROADCAST = b"\xff" * 6
VERSION = b"\x02\x00"
VENDOR_GUID = bytes.fromhex("bf6db409c83d44a3a36d21797d2f73f9")
DISCOVERY, STATIC, REBOOT, DHCP = 1, 3, 5, 7
FIELDS = "mac ip mask gateway name hwname firmware dhcp ports devid password kind"


def ip_bytes(text):
    return socket.inet_aton(text)


class Device:
    def __init__(self, line):
        values = dict(zip(FIELDS.split(), line.split()))
        self.mac = bytes.fromhex(values["mac"].replace(":", ""))
        self.ip, self.mask, self.gateway = (ip_bytes(values[k]) for k in ("ip", "mask", "gateway"))
        self.name, self.hwname, self.firmware = values["name"], values["hwname"], values["firmware"]
        self.dhcp, self.ports = int(values["dhcp"]), int(values["ports"])
        self.devid = bytes.fromhex(values["devid"].replace("-", ""))
        self.password = b"" if values["password"] == "-" else values["password"].encode("ascii")
        self.challenge = os.urandom(8) if values["kind"] == "challenge" else None

    def describe(self, v2):
        options = [(1, self.mac), (2, self.ip), (3, self.mask), (11, self.gateway),
                   (4, self.name.encode()), (13, self.hwname.encode()), (8, self.firmware.encode()),
                   (16, bytes([self.dhcp])), (18, bytes([self.ports])), (26, self.devid)]
        if v2 and self.challenge is not None:
            options += [(20, VERSION), (21, VENDOR_GUID), (23, self.challenge)]
        return options

    def authenticated(self, password, signed, operation, extra):
        if self.challenge is None:
            return password == self.password
        if not signed:
            return False
        digest = hashlib.md5(self.challenge + self.password + bytes([0, operation]) + extra + self.mac + b"\x10")
        return password == digest.digest()


def options(data):
    """The code/length/value options of data, as a dict."""
    found, i = {}, 0
    while i + 1 < len(data):
        found.setdefault(data[i], data[i + 2:i + 2 + data[i + 1]])
        i += 2 + data[i + 1]
    return found


def message(cookie, kind, opts):
    payload = b"".join(bytes([code, len(value)]) + value for code, value in opts)
    return cookie + struct.pack(">HH", kind, len(payload)) + payload


def answer(devices, data):
    """The answers to one request, a datagram each."""
    if len(data) < 14:
        return []
    cookie, kind = data[:4], struct.unpack(">H", data[4:6])[0]
    body = data[8:8 + data[7]]
    if cookie not in (b"DVKT", b"DIGI"):
        return []
    if kind == DISCOVERY:
        mac, v2 = body[:6], len(body) > 6
        for d in devices:
            if mac == d.mac and v2 and d.challenge is not None:
                d.challenge = os.urandom(8)
        return [message(cookie, DISCOVERY + 1, d.describe(v2)) for d in devices
                if mac in (BROADCAST, d.mac) and (cookie == b"DVKT" or not v2)]
    if kind == STATIC:
        addresses, mac, rest, mode = body[:12], body[12:18], body[18:], None
    elif kind == DHCP:
        mode, mac, rest, addresses = body[0], body[1:7], body[7:], b""
    elif kind == REBOOT:
        mac, rest, addresses, mode = body[:6], body[6:], b"", None
    else:
        return []
    device = next((d for d in devices if d.mac == mac), None)
    if device is None or not rest:
        return []
    password, signed = rest[1:1 + rest[0]], bool(options(rest[1 + rest[0]:]))
    extra = addresses if kind == STATIC else bytes([mode]) if kind == DHCP else b""
    if not device.authenticated(password, signed, kind, extra):
        return [message(cookie, kind + 1, [(1, device.mac), (9, b"Authentication Failure"), (10, b"\xff")])]
    if kind == STATIC:
        device.ip, device.mask, device.gateway, device.dhcp = addresses[:4], addresses[4:8], addresses[8:], 0
    elif kind == DHCP:
        device.dhcp = 1 if mode else 0
    if device.challenge is not None:
        device.challenge = os.urandom(8)
    print("%s: %s done" % (device.name, {STATIC: "static IP", DHCP: "DHCP", REBOOT: "reboot"}[kind]), flush=True)
    return [message(cookie, kind + 1, [(1, device.mac), (9, b"Operation Successful"), (10, b"\x00")])]


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(__file__), "devices.txt")
    with open(path) as f:
        devices = [Device(line) for line in f if line.strip() and not line.startswith("#")]
    listener = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind((GROUP, PORT))
    listener.setsockopt(socket.IPPROTO_IP, socket.IP_ADD_MEMBERSHIP,
                        socket.inet_aton(GROUP) + socket.inet_aton("127.0.0.1"))
    sender = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    print("%d devices listening on %s:%d" % (len(devices), GROUP, PORT), flush=True)
    while True:
        data, peer = listener.recvfrom(1024)
        for reply in answer(devices, data):
            sender.sendto(reply, peer)


if __name__ == "__main__":
    main()
