#!/usr/bin/env python3
"""Stand-in for the LED controller board (a device), not part of Calriro.

It opens a pseudo-terminal, links it where SerialPort.GetPortNames finds it (/dev/ttyUSB<n>) and
answers as Calriro's code expects (SerialLink, TransferSession, MainForm, PortMapForm, FrameBuilder
and ProgramReader are its specification). It keeps its ROM and flash in memory; a board never
written answers as blank flash.

  board.py [--link /dev/ttyUSB0] [--model V80|V82|V90] [--v6]

SIGUSR1 makes it act as a newly plugged board: it forgets its program and sends the plug request
88 AA AA. With --v6 it is a V6 board: it answers only the V6 handshake, asks for frames with a
132-byte request and acknowledges each frame with AA.
"""
import argparse
import os
import select
import signal
import sys
import tty

COMMAND_SIZE = 136
V6_FRAME_SIZE = 135
ROM_LENGTH = 128
MODELS = {"V80": 0x04, "V82": 0x05, "V90": 0x06}
# Commands (DeviceCommand)
RESET, READ_ROM, READ_FLASH, UPDATE_FLASH, START_SEND_DATA, UPDATE_SPEED_BRIGHTNESS, READ_HARDWARE_INFO = 1, 2, 3, 4, 5, 6, 7
PORTS, FLASH_KB, HARDWARE_VERSION, FIRMWARE = 110, 32, 3, (2, 1)


class Board:
    def __init__(self, model, v6):
        self.model = MODELS[model]
        self.v6 = v6
        self.handshake = 0
        self.blank()

    def blank(self):
        self.rom = bytearray([0xFF] * ROM_LENGTH)
        self.payload = bytearray()
        self.written = False

    def locked(self):
        # As ProgramReader reads ROM byte 2: 0 and 255 mean readable.
        return 0 < self.rom[2] < 255

    def hardware_info(self):
        size = ROM_LENGTH + len(self.payload) if self.written else 0
        groups = 5 if self.model == MODELS["V80"] else 20
        software = {0x04: 80, 0x05: 82, 0x06: 90}[self.model]
        row_delay = 1 if self.model == MODELS["V82"] else 0
        return bytes([0x88, 0x03, PORTS, FLASH_KB, 1 if self.locked() else 0, groups, software,
                      HARDWARE_VERSION, FIRMWARE[0], FIRMWARE[1], row_delay, size >> 8 & 0xFF, size & 0xFF])

    def take(self, buffer):
        """Handles the complete messages at the start of buffer; returns (bytes used, reply)."""
        if buffer[0] != 0xAA:
            return 1, b""          # not a message start: skipped (the V6 closing zero block, noise)
        if self.v6 and len(buffer) >= 2 and buffer[1] == 50:
            if len(buffer) < V6_FRAME_SIZE:
                return 0, b""
            handshake = buffer[2] == 100 and buffer[3:7] == b"\0\0\0\0"
            # The handshake gets a 132-byte frame request; each frame is acknowledged.
            return V6_FRAME_SIZE, bytes(132) if handshake else b"\xaa"
        if len(buffer) < COMMAND_SIZE:
            return 0, b""
        if self.v6:
            return COMMAND_SIZE, b""  # a V6 board answers no standard command
        frame = buffer[:COMMAND_SIZE]
        return COMMAND_SIZE, self.command(frame)

    def command(self, frame):
        command = frame[1]
        if command == START_SEND_DATA:
            # As SerialLink.BuildCommand: byte 10 XOR the byte it points at.
            self.handshake = frame[frame[10]] ^ frame[10]
            return bytes([self.handshake, self.model])
        if command == 0:
            if frame[2] == 0:                      # the ROM frame starts a program
                self.rom[:] = frame[8:8 + ROM_LENGTH]
                self.payload = bytearray()
                self.written = True
            else:                                  # a data frame: 128 payload bytes at its sequence
                offset = (frame[3] | frame[4] << 8) - 1
                end = (offset + 1) * 128
                if len(self.payload) < end:
                    self.payload.extend(bytes(end - len(self.payload)))
                self.payload[offset * 128:end] = frame[8:136]
            return bytes([self.handshake, self.model])
        if command == READ_HARDWARE_INFO:
            return self.hardware_info()
        if command == READ_FLASH:
            return bytes([0x88, 0x02]) + bytes(self.rom) + bytes(self.payload)
        if command == READ_ROM:
            return bytes([0x88, 0x01]) + bytes(6) + bytes(self.rom)
        if command == UPDATE_FLASH:               # the port map frame: ROM bytes 0-3 and the map
            self.rom[0:4] = frame[8:12]
            self.rom[10:ROM_LENGTH] = frame[18:136]
        elif command == UPDATE_SPEED_BRIGHTNESS:
            self.rom[0] = frame[2]
            self.rom[1] = frame[3]
        return b""                                 # Reset and the writes get no reply


def main():
    parser = argparse.ArgumentParser(description="LED board stand-in")
    parser.add_argument("--link", default="/dev/ttyUSB0")
    parser.add_argument("--model", default="V82", choices=sorted(MODELS))
    parser.add_argument("--v6", action="store_true")
    options = parser.parse_args()

    board = Board(options.model, options.v6)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(options.link):
        os.remove(options.link)
    os.symlink(os.ttyname(slave), options.link)
    plugged = os.pipe()
    signal.signal(signal.SIGUSR1, lambda *_: os.write(plugged[1], b"!"))
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(f"board ready on {options.link}", flush=True)

    buffer = bytearray()
    try:
        while True:
            ready, _, _ = select.select([master, plugged[0]], [], [])
            if plugged[0] in ready:
                os.read(plugged[0], 64)
                board.blank()
                os.write(master, b"\x88\xaa\xaa")
            if master in ready:
                buffer += os.read(master, 4096)
                while buffer:
                    used, reply = board.take(bytes(buffer))
                    if used == 0:
                        break
                    del buffer[:used]
                    if reply:
                        os.write(master, reply)
    finally:
        if os.path.islink(options.link):
            os.remove(options.link)


if __name__ == "__main__":
    main()
