#!/usr/bin/env python3
"""Stand-in for the sliding-door controller on the configurator's serial line.

It is not the controller: it creates a pseudo-terminal, links its slave end at the path given
(default /dev/ttyUSB0), holds that end open so the program can close and reopen the port, and
answers the text protocol that src/MDC4_GUI/frmGUI.cs speaks, computed from the parameters it
holds (the ones English.lang names). After BOOTLOADER = 1 its bootloader takes the line and
answers the byte commands of frmFirmwareUpdate.cs until it starts the image it was given.

    controller.py [PATH] [--password LEVEL=PASSWORD ...]
"""
import argparse
import os
import re
import select
import signal
import sys
import tty

PASSWORDS = {0: "", 1: "", 5: "customer", 10: "service", 15: "factory", 31: "super"}

# name: (default, minimum, maximum, read-only); strings have None as limits.
SETTINGS = {
    "AutoSave": (1, 0, 1, False),
    "EscapeRoute": (1, 0, 2, False),
    "ConfigurationName": ('"Default"', None, None, False),
    "InvertMotor": (0, 0, 1, False),
    "ProductionTest": (0, 0, 1, False),
    "OpenSpeed": (500, 50, 1000, False),
    "CloseSpeed": (300, 50, 800, False),
    "HoldOpenTime": (5, 0, 60, False),
    "Inputs": (3, 0, 7, False),
}
VALUES = {
    "ServiceMode": (0, 0, 1, False),
    "AccessLevel": (0, 0, 31, True),
    "ErrorList1": (0, 0, 0xFFFF, True),
    "SoftwareVersionEM": (0x01020003, 0, 0xFFFFFFFF, True),
    "SoftwareVersionPS": (0x01000005, 0, 0xFFFFFFFF, True),
    "LockMainVoltage": (12000, 0, 0xFFFF, True),
    "LockAuxVoltage": (0xFFFF, 0, 0xFFFF, True),
    "DoorState": (0, 0, 3, True),
    "Cycles": (1234, 0, 0xFFFFFFFF, True),
}
CLEAR_ESCAPE_ROUTE = 0x4E6F4552
WRITE_LEVEL = 5
SERVICE_LEVEL = 10

BOOT_VERSION = 0x00020027
HARDWARE_VERSION = 0x01000000
BLANK = 0xFFFFFFFF


def crc16(data):
    """CRC-16 with polynomial 0x1021 from 0xFFFF, as frmFirmwareUpdate.ProcessByteCRC."""
    crc = 0xFFFF
    for byte in data:
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else crc << 1
            crc &= 0xFFFF
    return crc


class Controller:
    def __init__(self, passwords):
        self.passwords = passwords
        self.table = dict(SETTINGS)
        self.table.update(VALUES)
        self.names = {name.upper(): name for name in self.table}
        self.state = {name: spec[0] for name, spec in self.table.items()}
        self.level = None
        self.booting = False
        self.text = b""
        self.binary = b""
        self.image = {}  # block address -> 256 bytes, kept by the bootloader

    # Application mode: text lines.
    def receive(self, data):
        out = b""
        if self.booting:
            self.binary += data
            return self.boot()
        self.text += data
        while True:
            match = re.search(rb"[\r\n]", self.text)
            if not match:
                return out
            line = self.text[:match.start()].decode("utf-8", "replace").strip()
            self.text = self.text[match.end():]
            if line:
                out += "".join(reply + "\r\n" for reply in self.command(line)).encode()
            if self.booting:
                self.binary, self.text = self.text, b""
                return out + self.boot()

    def show(self, name):
        return "%s = %s" % (name.upper(), self.state[name])

    def error(self, code, word, text):
        return "ERROR (0x%04X): %s %s" % (code, word.upper(), text)

    def command(self, line):
        login = re.match(r"LOGIN\s+(\d+)\s*,\s*\"(.*)\"$", line, re.I)
        if login:
            level = int(login.group(1))
            if level in self.passwords and self.passwords[level] == login.group(2):
                self.level = level
                self.state["AccessLevel"] = level
                return ["ACCESSLEVEL = %d" % level]
            return [self.error(0x8104, "LOGIN", "invalid password")]
        if line.upper() == "LOGOUT":
            self.level = None
            self.state["AccessLevel"] = 0
            return ["OK: LOGOUT"]
        word = re.split(r"[\s=]", line, 1)[0]
        if self.level is None:
            return [self.error(0x810C, word, "Access denied")]
        assignment = re.match(r"(\w+)\s*=\s*(.*)$", line)
        upper = (assignment.group(1) if assignment else line).upper()
        if upper == "SHOWPARAMETERS":
            return ["OK: SHOWPARAMETERS"] + [self.show(n) for n in SETTINGS] + [""]
        if upper == "SHOWVALUES":
            return ["OK: SHOWVALUES"] + [self.show(n) for n in VALUES] + [""]
        if upper == "SAVE":
            return ["OK: SAVE"]
        if upper == "INITIALISE":
            self.state.update({name: spec[0] for name, spec in SETTINGS.items()})
            return ["OK: INITIALISE"]
        if upper == "CLEARCYCLES":
            self.state["Cycles"] = 0
            return ["OK: CLEARCYCLES"]
        if upper in ("TRIGGERPORTER", "BOOTLOADER") and assignment:
            if self.level < (SERVICE_LEVEL if upper == "BOOTLOADER" else WRITE_LEVEL):
                return [self.error(0x810C, upper, "Access denied")]
            if upper == "BOOTLOADER":
                self.booting = True
            else:
                self.state["Cycles"] += 1
            return ["OK: " + upper]
        name = self.names.get(upper)
        if name is None:
            return [self.error(0x8108, word, "Unknown command")]
        if not assignment:
            return [self.show(name)]
        return [self.assign(name, assignment.group(2).strip())]

    def assign(self, name, text):
        default, low, high, readonly = self.table[name]
        if readonly or self.level < WRITE_LEVEL:
            return self.error(0x8103, name, "Read only")
        if low is None:
            if len(text) < 2 or text[0] != '"' or text[-1] != '"':
                return self.error(0x8104, name, "Invalid value")
            value = text
        else:
            if not re.match(r"-?\d+$", text):
                return self.error(0x8104, name, "Invalid value")
            value = int(text)
            if name == "EscapeRoute" and value == CLEAR_ESCAPE_ROUTE:
                value = 0
            elif name == "EscapeRoute" and value == 0:
                return self.error(0x8107, name, "Safety setting not allowed")
            elif not low <= value <= high:
                return self.error(0x8101, name, "Out of range")
        self.state[name] = value
        return "OK: " + self.show(name)

    # Bootloader mode: byte commands.
    def boot(self):
        out = b""
        while self.binary:
            command = self.binary[0]
            if command == ord("B"):
                out += b"#BM>"
                size = 1
            elif command in b"Vhv":
                version = {ord("V"): BOOT_VERSION, ord("h"): HARDWARE_VERSION}.get(command)
                if version is None:
                    version = self.version() if self.image else BLANK
                out += b"A" + version.to_bytes(4, "little") + bytes(4)
                size = 1
            elif command in (0x65, 0x70):
                size = 6 if command == 0x65 else 262
                if len(self.binary) < size:
                    break
                frame = self.binary[:size]
                if crc16(frame[:-2]) != int.from_bytes(frame[-2:], "big"):
                    out += b"N"
                else:
                    address = int.from_bytes(frame[1:4], "big")
                    if command == 0x65:
                        self.image = {a: b for a, b in self.image.items() if a < address}
                    else:
                        self.image[address] = frame[4:260]
                    out += b"AS" + b"DONE"
            elif command == ord("x"):
                out += b"AS"
                self.booting = False
                self.state["SoftwareVersionEM"] = self.version()
                self.binary, self.text = b"", self.binary[1:]
                return out + self.receive(b"")
            else:
                size = 1
            self.binary = self.binary[size:]
        return out

    def version(self):
        return int.from_bytes(self.image[min(self.image)][8:12], "little") if self.image else BLANK


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the sliding-door controller.")
    parser.add_argument("path", nargs="?", default="/dev/ttyUSB0")
    parser.add_argument("--password", action="append", default=[], metavar="LEVEL=PASSWORD")
    args = parser.parse_args()
    passwords = dict(PASSWORDS)
    for item in args.password:
        level, _, password = item.partition("=")
        passwords[int(level)] = password
    controller = Controller(passwords)

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.path):
        os.remove(args.path)
    os.symlink(os.ttyname(slave), args.path)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("controller on %s (%s)" % (args.path, os.ttyname(slave)), flush=True)
    try:
        while True:
            select.select([master], [], [])
            reply = controller.receive(os.read(master, 4096))
            if reply:
                os.write(master, reply)
    finally:
        os.remove(args.path)


if __name__ == "__main__":
    main()
