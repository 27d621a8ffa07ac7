#!/usr/bin/env python3
"""The far end of the example's network plug-ins, on loopback only.
  udp_peer.py freedmx [port]          a freeDMX access point on 127.0.0.1:10100: answers the handshake
                                      with A7 and prints the channels it is sent, until released (AC)
  udp_peer.py artnet-listen [seconds] prints the ArtDmx packets broadcast on loopback (127.255.255.255:6454)
  udp_peer.py artnet-send UNIVERSE v,v,...  sends one ArtDmx to the node on 127.0.0.1:6454"""
import socket, sys, time

def freedmx(port=10100):
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.bind(("127.0.0.1", port))
    s.settimeout(10)
    while True:
        d, a = s.recvfrom(2048)
        if d[:1] == b"\xe5":
            s.sendto(b"\xa7", a)
            print("handshake from", a, flush=True)
        elif d == b"\xac":
            print("released", flush=True)
            return
        elif d != b"\xaa":
            # 3 bytes per channel: header (address bits 7-8, value bit 7), address, value
            print(" ".join("%d=%d" % (d[i + 1] | (d[i] & 6) << 6, d[i + 2] | (d[i] & 1) << 7) for i in range(0, len(d) - 2, 3)), flush=True)

def artnet_listen(seconds=5):
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.bind(("127.255.255.255", 6454))
    s.settimeout(0.2)
    end = time.time() + seconds
    while time.time() < end:
        try:
            d, a = s.recvfrom(1024)
        except socket.timeout:
            continue
        if d[:8] == b"Art-Net\0" and d[8:10] == b"\x00\x50":
            data = d[18:18 + (d[16] << 8 | d[17])]
            print("ArtDmx universe %d seq %d: %s + %d zero bytes" % (d[14] | d[15] << 8, d[12], data.rstrip(b"\0").hex(), len(data) - len(data.rstrip(b"\0"))), flush=True)

def artnet_send(universe, values):
    data = bytes(int(v, 0) for v in values.split(","))
    data += b"\0" * (len(data) & 1)
    p = b"Art-Net\0\x00\x50\x00\x0e\x00\x00" + bytes([universe & 0xFF, universe >> 8, len(data) >> 8, len(data) & 0xFF]) + data
    socket.socket(socket.AF_INET, socket.SOCK_DGRAM).sendto(p, ("127.0.0.1", 6454))

if __name__ == "__main__":
    args = sys.argv[1:]
    if args[:1] == ["freedmx"]:
        freedmx(*map(int, args[1:]))
    elif args[:1] == ["artnet-listen"]:
        artnet_listen(*map(float, args[1:]))
    elif args[:1] == ["artnet-send"] and len(args) == 3:
        artnet_send(int(args[1]), args[2])
    else:
        print(__doc__)
