#!/usr/bin/env python3
"""Stand-in for a PTZ camera driven with VISCA, either over IP (UDP on loopback: 8-byte header then
the command) or on a serial line (a pty whose slave side is linked at a given path).

It answers commands with ACK and completion, inquiries with a response, the serial broadcasts
(address set, interface clear) as a chain of one camera does, and appends every command it got,
in hex, one per line, to LOG, so a test can read what the camera received.

    visca_camera.py udp PORT LOG
    visca_camera.py serial LINK LOG

LOG is created once the camera listens.
"""
import os
import socket
import sys
import tty


class Camera:
    def __init__(self, log_path):
        self.log_path = log_path
        self.address = 1
        self.focus_mode = 0x02  # auto

    def record(self, data):
        with open(self.log_path, "a") as log:
            log.write(data.hex(" ").upper() + "\n")

    def answer(self, packet):
        """Replies to one VISCA packet (ending with FF), as a list of packets."""
        self.record(packet)
        if len(packet) < 3:
            return []
        if packet[0] == 0x88 and packet[1] == 0x30:  # address set: take the address, pass on the next
            self.address = packet[2]
            return [bytes([0x88, 0x30, packet[2] + 1, 0xFF])]
        if packet[0] == 0x88 and packet[1:3] == b"\x01\x00":  # interface clear: passed on
            return [packet]
        reply = (self.address + 8) << 4
        if packet[1] == 0x01:  # command
            if packet[2:4] == b"\x04\x38":
                self.focus_mode = packet[4]
            return [bytes([reply, 0x41, 0xFF]), bytes([reply, 0x51, 0xFF])]
        if packet[1] == 0x09 and packet[2:4] == b"\x04\x38":  # focus mode inquiry
            return [bytes([reply, 0x50, self.focus_mode, 0xFF])]
        return [bytes([reply, 0x60, 0x02, 0xFF])]  # syntax error


def serve_udp(camera, port):
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("127.0.0.1", port))
    open(camera.log_path, "a").close()
    while True:
        data, sender = sock.recvfrom(2048)
        if len(data) < 8:
            continue
        kind, sequence, payload = data[0:2], data[4:8], data[8:]
        if kind == b"\x02\x00":  # control command (sequence reset)
            camera.record(payload)
            replies = [(b"\x02\x01", b"\x01")]
        else:
            replies = [(b"\x01\x11", r) for r in camera.answer(payload)]
        for reply_kind, reply in replies:
            sock.sendto(reply_kind + len(reply).to_bytes(2, "big") + sequence + reply, sender)


def serve_serial(camera, link):
    master, slave = os.openpty()
    tty.setraw(slave)  # no echo, bytes as they are; the slave stays open so the line lives on
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    open(camera.log_path, "a").close()
    pending = b""
    while True:
        pending += os.read(master, 1024)
        while b"\xff" in pending:
            packet, pending = pending.split(b"\xff", 1)
            for reply in camera.answer(packet + b"\xff"):
                os.write(master, reply)


if __name__ == "__main__":
    mode, where, log_path = sys.argv[1:4]
    if mode == "udp":
        serve_udp(Camera(log_path), int(where))
    else:
        serve_serial(Camera(log_path), where)
