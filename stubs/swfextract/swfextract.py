#!/usr/bin/env python3
# Stand-in for swfextract (from swftools, which Debian no longer ships): the one use the recorder
# makes of it, "swfextract -b <id> <file.swf> -o <out>", which writes the DefineBinaryData tag with
# that character id out of a SWF file (plain FWS or zlib-compressed CWS).
import struct
import sys
import zlib

DEFINE_BINARY_DATA = 87


def binary_data(swf, char_id):
    sig = swf[:3]
    if sig == b"CWS":
        body = zlib.decompress(swf[8:])
    elif sig == b"FWS":
        body = swf[8:]
    else:
        raise ValueError("not a SWF file")
    nbits = body[0] >> 3
    pos = (5 + 4 * nbits + 7) // 8 + 4  # frame rect, frame rate, frame count
    while pos + 2 <= len(body):
        code_len, = struct.unpack_from("<H", body, pos)
        pos += 2
        code, length = code_len >> 6, code_len & 0x3F
        if length == 0x3F:
            length, = struct.unpack_from("<I", body, pos)
            pos += 4
        if code == DEFINE_BINARY_DATA and struct.unpack_from("<H", body, pos)[0] == char_id:
            return body[pos + 6:pos + length]
        if code == 0:
            break
        pos += length
    raise KeyError("no binary data with id %d" % char_id)


def main(argv):
    char_id, out, swf_path = None, None, None
    args = iter(argv)
    for a in args:
        if a == "-b":
            char_id = int(next(args))
        elif a == "-o":
            out = next(args)
        else:
            swf_path = a
    if char_id is None or out is None or swf_path is None:
        sys.stderr.write("usage: swfextract -b <id> <file.swf> -o <output>\n")
        return 1
    with open(swf_path, "rb") as f:
        data = binary_data(f.read(), char_id)
    with open(out, "wb") as f:
        f.write(data)
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
