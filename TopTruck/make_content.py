#!/usr/bin/env python3
"""Writes the game's placeholder content (the output is committed): the .xnb assets into
TopTruck/Content, and the XML data that the game reads beside itself into GraphicsXML and LevelXML.

MonoGame loads only .xnb files and no content pipeline tool is served here, so this writes them
directly: two SpriteFonts whose glyphs are plain filled cells, two sprite-sheet textures in which
every sub-texture is a plain colour with a one-pixel darker edge, the sprite-sheet XML files that
name them, the sound effects as short silences, and the 36 level files (LevelXML/Stage<p>_Level<l>.xml).
Run: python3 TopTruck/make_content.py
"""
import os
import struct
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.join(HERE, "Content")

XNA = "Microsoft.Xna.Framework"
ASM = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"


def uleb(n):
    out = bytearray()
    while True:
        b = n & 0x7F
        n >>= 7
        out.append(b | (0x80 if n else 0))
        if not n:
            return bytes(out)


def xstr(s):
    data = s.encode("utf-8")
    return uleb(len(data)) + data


def xnb(path, readers, body):
    """An uncompressed XNB for DesktopGL: header, reader manifest, no shared resources, object."""
    payload = uleb(len(readers)) + b"".join(xstr(r) + struct.pack("<i", 0) for r in readers) + uleb(0) + body
    data = b"XNBd" + bytes([5, 0]) + struct.pack("<I", 10 + len(payload)) + payload
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def texture_body(width, height, pixels):
    # SurfaceFormat.Color, one mip level of RGBA bytes.
    return struct.pack("<iiii", 0, width, height, 1) + struct.pack("<i", len(pixels)) + bytes(pixels)


def fill(pixels, width, rect, rgba, edge=True):
    x0, y0, w, h = rect
    dark = tuple(int(c * 0.55) for c in rgba[:3]) + (rgba[3],)
    inner = bytes(dark + rgba * (w - 2) + dark) if edge and w > 1 else bytes(rgba * w)
    outer = bytes(dark * w) if edge else inner
    for y in range(y0, y0 + h):
        row = (y * width + x0) * 4
        pixels[row:row + 4 * w] = outer if y in (y0, y0 + h - 1) else inner


def colour(name):
    """A light colour picked from the name, so neighbouring placeholders can be told apart."""
    h = zlib.crc32(name.encode())
    return (110 + h % 140, 110 + (h >> 8) % 140, 110 + (h >> 16) % 140, 255)


def pack(sprites, width):
    """Shelf packing, tallest first. Returns {name: (x, y, w, h)} and the texture height."""
    placed, x, y, shelf = {}, 0, 0, 0
    for name, (w, h) in sorted(sprites.items(), key=lambda s: (-s[1][1], s[0])):
        if x + w > width:
            x, y, shelf = 0, y + shelf, 0
        placed[name] = (x, y, w, h)
        x += w
        shelf = max(shelf, h)
    return placed, y + shelf


def sprite_sheet(asset, sprites, width):
    placed, height = pack(sprites, width)
    pixels = bytearray(width * height * 4)
    for name, rect in placed.items():
        if name == "pixel":
            fill(pixels, width, rect, (255, 255, 255, 255), edge=False)
        else:
            fill(pixels, width, rect, colour(name))
    xnb(os.path.join(OUT, asset + ".xnb"), [XNA + ".Content.Texture2DReader"], uleb(1) + texture_body(width, height, pixels))
    lines = ['<TextureAtlas imagePath="%s">' % asset]
    for name, (x, y, w, h) in sorted(placed.items()):
        lines.append('  <SubTexture name="%s" x="%d" y="%d" width="%d" height="%d"/>' % (name, x, y, w, h))
    lines.append("</TextureAtlas>")
    os.makedirs(os.path.join(HERE, "GraphicsXML"), exist_ok=True)
    with open(os.path.join(HERE, "GraphicsXML", asset + ".xml"), "w") as f:
        f.write("\n".join(lines) + "\n")


def sprite_font(asset, cell_w, cell_h, line_spacing):
    """ASCII 32-126 in a 16-column grid; each glyph a filled white cell, the space left clear."""
    chars = [chr(c) for c in range(32, 127)]
    cols = 16
    width, height = cols * (cell_w + 2), ((len(chars) + cols - 1) // cols) * (cell_h + 2)
    pixels = bytearray(width * height * 4)
    glyphs, cropping, kerning = [], [], []
    for i, ch in enumerate(chars):
        x, y = (i % cols) * (cell_w + 2) + 1, (i // cols) * (cell_h + 2) + 1
        if ch != " ":
            fill(pixels, width, (x, y, cell_w, cell_h), (255, 255, 255, 255), edge=False)
        glyphs.append((x, y, cell_w, cell_h))
        cropping.append((0, 0, cell_w, cell_h))
        kerning.append((0.0, float(cell_w), 2.0))
    rect = lambda r: struct.pack("<iiii", *r)
    body = uleb(1)
    body += uleb(2) + texture_body(width, height, pixels)
    body += uleb(3) + struct.pack("<i", len(glyphs)) + b"".join(rect(r) for r in glyphs)
    body += uleb(3) + struct.pack("<i", len(cropping)) + b"".join(rect(r) for r in cropping)
    body += uleb(5) + struct.pack("<i", len(chars)) + "".join(chars).encode("ascii")
    body += struct.pack("<if", line_spacing, 0.0)
    body += uleb(7) + struct.pack("<i", len(kerning)) + b"".join(struct.pack("<fff", *k) for k in kerning)
    body += b"\x01" + b"?"
    readers = [XNA + ".Content.SpriteFontReader", XNA + ".Content.Texture2DReader",
               XNA + ".Content.ListReader`1[[" + XNA + ".Rectangle" + ASM + "]]", XNA + ".Content.RectangleReader",
               XNA + ".Content.ListReader`1[[System.Char, mscorlib]]", XNA + ".Content.CharReader",
               XNA + ".Content.ListReader`1[[" + XNA + ".Vector3" + ASM + "]]", XNA + ".Content.Vector3Reader"]
    xnb(os.path.join(OUT, asset + ".xnb"), readers, body)


def silence(asset, seconds=0.1, rate=22050):
    data = bytes(int(seconds * rate) * 2)
    fmt = struct.pack("<HHIIHHH", 1, 1, rate, rate * 2, 2, 16, 0)
    body = uleb(1) + struct.pack("<i", len(fmt)) + fmt + struct.pack("<i", len(data)) + data
    body += struct.pack("<iii", 0, len(data) // 2, int(seconds * 1000))
    xnb(os.path.join(OUT, asset + ".xnb"), [XNA + ".Content.SoundEffectReader"], body)


def song(path, ogg, duration_ms):
    """A Song that streams the .ogg file beside it (the engine tests' MusicFile asset)."""
    body = uleb(1) + xstr(ogg) + uleb(2) + struct.pack("<i", duration_ms)
    xnb(path, [XNA + ".Content.SongReader", XNA + ".Content.Int32Reader"], body)


def main_sprites():
    s = {}
    # Full-screen backgrounds: drawn at scale 0.75, so 1067x640 fills 800x480.
    for name in ["back_main_hd", "back_levelselect_hd", "back_settings_hd"]:
        s[name] = (1067, 640)
    for n in range(1, 4):
        s["Stage%d_background" % n] = (500, 300)        # scale 1.6
        s["Stage%d_ground_repeat" % n] = (256, 60)      # tiled strip, bottom of the view
    s.update({
        "instructions": (800, 480), "congratulations": (500, 300), "levelcomplete": (600, 400),
        "truckSelectWindow": (500, 350), "wp7": (200, 300),
        "btn_play_hd": (160, 80), "btn_settings_hd": (160, 80), "btn_back_hd": (160, 80),
        "btn_truck_hd": (200, 100), "btn_level_hd": (120, 120),
        "bikeAdWide": (600, 300), "clownAdWide": (600, 300),
        "pack1Icon": (500, 350), "pack2Icon": (500, 350), "pack3Icon": (500, 350),
        "volumeKnob": (20, 20), "starLit2": (40, 40), "star2": (40, 40), "starLit1": (24, 24), "starLit": (40, 40),
        "joystick2_standalone": (40, 40), "volumeBarMiddle": (10, 20), "volumeBarLeft": (10, 20), "volumeBarRight": (10, 20),
        "accelerometerText": (240, 60), "sliderText": (240, 60),
        "xboxControllerButtonA": (60, 60), "xboxControllerButtonB": (60, 60),
        "restart": (70, 70), "home": (70, 70), "reset": (70, 70), "next": (70, 70), "pause": (70, 70), "truck": (70, 70),
        "joystick2": (60, 60), "joystickMiddle": (10, 30), "joystickLeft": (15, 30), "joystickRight": (15, 30),
        "go button": (140, 140), "stop button": (140, 140), "tutorial_arrow": (40, 20),
        "crowdometerEdge": (20, 30), "crowdometerCap": (20, 30), "crowdometerMiddle": (4, 30), "crowdometerFill": (4, 24),
        "pixel": (1, 1), "snake": (80, 60), "snakeTongue1": (30, 10), "snakeTongue2": (30, 10),
        "frost": (80, 60), "frostSparkle": (30, 30), "pickupBorder": (60, 60),
    })
    # Level objects: pickups and one decoration a pack.
    s.update({"pickup1": (40, 40), "pickupBad1": (40, 40), "cactus1": (60, 120), "tree1": (80, 140), "snowman1": (60, 90)})
    for n in range(16):
        s["truckBody%02d" % n] = (200, 100)
        s["wheel%02d" % n] = (106, 106)
        s["wheelRim%02d" % n] = (60, 60)
    crushables = ["car%d" % i for i in range(1, 6)] + ["j_car%d" % i for i in range(1, 6)] + \
                 ["i_car%d" % i for i in range(1, 6)] + ["limo1", "limo2", "j_hut1", "i_ice-igloo1"]
    for name in crushables:
        size = (150, 50) if name.startswith("limo") else (110, 90) if name in ("j_hut1", "i_ice-igloo1") else (100, 50)
        for suffix, shrink in (("", 0), ("crush1", 15), ("crush2", 30)):
            s[name + suffix] = (size[0], size[1] - shrink)
    for i in range(1, 9):
        s["smokeEffect%04d" % i] = (64, 64)
    for i in range(1, 14):
        s["j_hut_anims_effect%04d" % i] = (64, 64)
        s["i_igloo_effect%04d" % i] = (64, 64)
    return s


GROUND = 90  # level Y of the flat ground (level files count Y upwards)
CRUSHABLES = [  # per pack: (type, sprite) pairs a level picks from
    [("car%d" % i, "car%d" % i) for i in range(1, 6)] + [("limo1", "limo1"), ("limo2", "limo2")],
    [("car%d" % i, "j_car%d" % i) for i in range(1, 6)] + [("jhut1", "j_hut1")],
    [("car%d" % i, "i_car%d" % i) for i in range(1, 6)] + [("iceigloo1", "i_ice-igloo1")],
]
DECORATION = ["cactus1", "tree1", "snowman1"]
UNLOCKS = {(1, 3): ["01"], (2, 2): ["02"], (1, 6): ["03"], (1, 12): ["04"], (2, 7): ["05"], (2, 8): ["06"],
           (2, 12): ["07"], (3, 2): ["08"], (1, 9): ["09"], (2, 11): ["10"], (3, 5): ["11"], (3, 9): ["12"],
           (3, 11): ["13"], (3, 12): ["14", "15"]}


def level(pack, number):
    """Flat ground with a hill, crushables with ramps over their roofs, two pickups and a decoration."""
    length = 2400 + 150 * number
    hill = 700 + 40 * number
    ground = [(-400, GROUND), (hill, GROUND), (hill + 150, GROUND + 40), (hill + 260, GROUND + 40),
              (hill + 410, GROUND), (length, GROUND)]
    objects = ['    <object sprite="%s.png" x="350" y="%d" zOrder="0" angle="0" scaleX="1"/>' % (DECORATION[pack], GROUND),
               '    <object sprite="pickup1.png" type="pickupGood" x="%d" y="%d" zOrder="40"/>' % (hill - 200, GROUND + 60),
               '    <object sprite="pickupBad1.png" type="pickupBad" x="%d" y="%d" zOrder="41"/>' % (hill + 600, GROUND + 60)]
    crushes = []
    kinds = CRUSHABLES[pack]
    for i, x in enumerate(range(hill + 900, length - 250, 450)):
        kind, sprite = kinds[(number + i) % len(kinds)]
        width = {"limo1": 150, "limo2": 150, "jhut1": 110, "iceigloo1": 110}.get(kind, 100)
        roof = 60 if kind in ("jhut1", "iceigloo1") else 35
        objects.append('    <object sprite="%s.png" type="%s" x="%d" y="%d" zOrder="%d" scaleX="1"/>' % (sprite, kind, x, GROUND, i + 1))
        points = [(-40, 0), (20, roof), (width - 20, roof), (width + 40, 0)]
        crushes.append("    <crushableObject>\n      <linked id=\"%d\"/>\n%s\n    </crushableObject>" % (
            i + 1, "\n".join('      <crushPoint x="%d" y="%d"/>' % pt for pt in points)))
    for j, truck in enumerate(UNLOCKS.get((pack + 1, number + 1), [])):
        objects.append('    <object type="truckUnlock" truck="%s" x="%d" y="%d" zOrder="%d"/>' % (truck, hill + 300 + 120 * j, GROUND + 100, 50 + j))
    return "\n".join([
        "<level>",
        '  <crowdometer star1="1" star2="2" star3="4" max="10" rate="0.02"/>',
        '  <bikeStart x="150" y="%d"/>' % (GROUND + 80),
        "  <collision>", "    <ground>"] + ['      <point x="%d" y="%d"/>' % pt for pt in ground] + [
        "    </ground>", "  </collision>", "  <objects>"] + objects + [
        "  </objects>", "  <crushableObjects>"] + crushes + ["  </crushableObjects>", "</level>", ""])


if __name__ == "__main__":
    os.makedirs(os.path.join(HERE, "LevelXML"), exist_ok=True)
    for p in range(3):
        for n in range(12):
            with open(os.path.join(HERE, "LevelXML", "Stage%d_Level%d.xml" % (p + 1, n + 1)), "w") as f:
                f.write(level(p, n))
    sprite_font("sixpack", 20, 28, 34)
    sprite_font("xeron", 16, 22, 26)
    sprite_sheet("preloaderSprite", {"splash_screen": (200, 120), "game_loading": (100, 100)}, 256)
    sprite_sheet("spriteXML", main_sprites(), 4096)
    # testSong.ogg beside it is 0.2 s of silence encoded by oggenc (vorbis-tools).
    song(os.path.join(HERE, "..", "tests", "ValmeLor.Tests", "Data", "testSong.xnb"), "testSong.ogg", 200)
    for sfx in ["sfx/carCrush", "sfx/hutCrush", "sfx/iceCrush", "sfx/pickup", "sfx/pickupBad", "sfx/yeah_2", "bgm/bgmusic1"]:
        silence(sfx, 1.0 if sfx.startswith("bgm") else 0.1)
