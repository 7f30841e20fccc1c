#!/usr/bin/env python3
# Writes the placeholder icons of the Explorer integration (the product's own icon files are not in the
# repository): Icons.res, the Win32 resources of MellaLor.ExplorerIntegration.Icons.dll (icon groups
# 101-108, which the folders and the overlay handler name as IconIndex -101...-108), and SendTo.ico, the
# application icon (resource 32512) of the Send To assemblies 002 and 004. Each icon is a 16x16 and a
# 32x32 square of one colour. Run: python3 make-icons.py (in this folder).
import struct

COLOURS = {  # group id: (r, g, b)
    101: (0x1f, 0x5f, 0xbf),  # product root
    102: (0x70, 0x70, 0x70),  # metadata folder
    103: (0xd0, 0x20, 0x20),  # disconnected / error
    104: (0xe0, 0x80, 0x10),  # tax folders
    105: (0x20, 0x90, 0x90),
    106: (0x20, 0xa0, 0x40),  # tax backup folders
    107: (0x80, 0x40, 0xb0),  # exchange folder
    108: (0xe0, 0xc0, 0x30),  # case folders
}
SENDTO = (0x1f, 0x5f, 0xbf)


def image(size, rgb):
    """A DIB as icons store it: BITMAPINFOHEADER (double height), 32-bit pixels, then the AND mask."""
    header = struct.pack('<IiiHHIIiiII', 40, size, size * 2, 1, 32, 0, 0, 0, 0, 0, 0)
    pixel = struct.pack('<BBBB', rgb[2], rgb[1], rgb[0], 0xff)
    border = struct.pack('<BBBB', rgb[2] // 2, rgb[1] // 2, rgb[0] // 2, 0xff)
    rows = b''
    for y in range(size):
        for x in range(size):
            rows += border if x in (0, size - 1) or y in (0, size - 1) else pixel
    mask_row = ((size + 31) // 32) * 4
    return header + rows + b'\0' * (mask_row * size)


def entry_fields(size, data):
    return (size % 256, size % 256, 0, 0, 1, 32, len(data))


def ico(rgb):
    images = [image(s, rgb) for s in (16, 32)]
    out = struct.pack('<HHH', 0, 1, len(images))
    offset = 6 + 16 * len(images)
    for s, data in zip((16, 32), images):
        out += struct.pack('<BBBBHHII', *entry_fields(s, data), offset)
        offset += len(data)
    return out + b''.join(images)


def res_entry(res_type, res_id, flags, data):
    header = struct.pack('<II', len(data), 32) + struct.pack('<HHHH', 0xffff, res_type, 0xffff, res_id)
    header += struct.pack('<IHHII', 0, flags, 0x0409, 0, 0)
    pad = (4 - len(data) % 4) % 4
    return header + data + b'\0' * pad


def res():
    out = res_entry(0, 0, 0, b'')  # the empty first entry that marks a 32-bit .res file
    next_icon = 1
    for group, rgb in sorted(COLOURS.items()):
        directory = struct.pack('<HHH', 0, 1, 2)
        for s in (16, 32):
            data = image(s, rgb)
            out += res_entry(3, next_icon, 0x1010, data)  # RT_ICON
            directory += struct.pack('<BBBBHHIH', *entry_fields(s, data), next_icon)
            next_icon += 1
        out += res_entry(14, group, 0x1030, directory)  # RT_GROUP_ICON
    return out


with open('Icons.res', 'wb') as f:
    f.write(res())
with open('SendTo.ico', 'wb') as f:
    f.write(ico(SENDTO))
