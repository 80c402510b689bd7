#!/usr/bin/env python3
"""Writes the placeholder content of src/Content/ as MonoGame 3.8 DesktopGL .xnb files:
sprites16x16 (256x256 Color texture, grey 32x32 cells with a darker 1 px edge), the GLSL
effects (MGFX v10, pixel shader only, SpriteBatch's vertex shader kept) and the sounds
(0.15 s of 16-bit mono silence).
Run: python3 tools/content/make_content.py   (from anywhere)
The fonts (font.xnb, fontBig.xnb) come from the .spritefont files beside this script:
  dotnet tool install dotnet-mgcb --version 3.8.3 --tool-path /tmp/mgcb
  cd tools/content && /tmp/mgcb/mgcb /platform:DesktopGL /outputDir:../../src/Content \
    /intermediateDir:/tmp/mgcbobj /importer:FontDescriptionImporter \
    /processor:FontDescriptionProcessor /build:font.spritefont /build:fontBig.spritefont
(needs Debian's libfreeimage-dev, libfreetype-dev and fonts-dejavu-core)."""
import os, struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '..', 'src', 'Content')
i32 = lambda v: struct.pack('<i', v)

def s7(n):  # .NET 7-bit encoded int
    b = b''
    while n >= 0x80: b += bytes([n & 0x7F | 0x80]); n >>= 7
    return b + bytes([n])

def st(s): b = s.encode(); return s7(len(b)) + b

def xnb(name, reader, data):
    body = s7(1) + st('Microsoft.Xna.Framework.Content.' + reader) + i32(0) + s7(0) + s7(1) + data
    with open(os.path.join(OUT, name + '.xnb'), 'wb') as f:
        f.write(b'XNBd\x05\x00' + i32(10 + len(body)) + body)

# Sprite sheet: each 32x32 cell flat light grey, 1 px darker edge.
px = bytearray()
for y in range(256):
    for x in range(256):
        edge = x % 32 in (0, 31) or y % 32 in (0, 31)
        px += bytes((150, 150, 150, 255) if edge else (200, 200, 200, 255))
xnb('sprites16x16', 'Texture2DReader', i32(0) + i32(256) + i32(256) + i32(1) + i32(len(px)) + px)

# Effects. SpriteBatch's vertex shader gives vFrontColor (tint) and vTexCoord0.xy.
# Moveable packs colour = (cell x/256, cell y/256, radius, progress 0..1). The cell origin is
# rounded to the 32 px grid (a colour byte is /255, not /256); p = position in the cell 0..1.
HEAD = '''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
'''
CELL = '''float hash(vec2 v) { return fract(sin(dot(v, vec2(12.9898, 78.233))) * 43758.5453); }
void main() {
vec4 c = vFrontColor; vec2 o = floor(c.rg * 8.0 + 0.5) / 8.0;
vec2 p = (vTexCoord0.xy - o) * 8.0; float a = %s; float R = c.b;
vec4 t = texture2D(ps_s0, vTexCoord0.xy);
// keep a texel while its noise value is above the progress and it lies inside a circle
// shrinking from the whole cell to the given radius
if (hash(floor(p * 32.0)) < a || length(p - 0.5) > mix(0.75, R, a)) discard;
gl_FragColor = t;
}'''
PLAIN = 'void main() { gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor; }'
FX = {
    # premultiplied alpha: inverse of rgb is a - rgb (1 - rgb where opaque), alpha kept
    'inverse': 'void main() {\nvec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n'
               'gl_FragColor = vec4(c.a - c.rgb, c.a);\n}',
    'dissolve': CELL % 'c.a',           # vanishes as alpha rises
    'materialize': CELL % '1.0 - c.a',  # appears as alpha rises
    # squeezes the sprite horizontally (on screen) into a vertical line as alpha rises
    'teleport': '''void main() {
vec4 c = vFrontColor; vec2 o = floor(c.rg * 8.0 + 0.5) / 8.0;
vec2 d = (vTexCoord0.xy - o) * 8.0 - 0.5;
vec2 sx = dFdx(vTexCoord0.xy); sx = dot(sx, sx) > 0.0 ? normalize(sx) : vec2(1.0, 0.0);
float k = dot(d, sx), w = max(1.0 - c.a, 0.001);
if (abs(k) > 0.5 * w) discard;
vec2 q = clamp(d + sx * (k / w - k) + 0.5, 0.0, 0.999);
gl_FragColor = texture2D(ps_s0, o + q / 8.0) * (1.0 - 0.5 * c.a);
}''',
    'ants': PLAIN, 'curve': PLAIN, 'circleSegment': PLAIN,
}

def mgfx(key, glsl):
    src = (HEAD + glsl + '\n').encode('ascii')
    b = b'MGFX\x0a\x00' + i32(key) + i32(0)  # no constant buffers
    # one pixel shader; sampler: 2D, texture slot 0, sampler slot 0, no state, ps_s0, param 0
    b += i32(1) + b'\x00' + i32(len(src)) + src + b'\x01' + b'\x00\x00\x00\x00' + st('ps_s0') + b'\x00'
    b += b'\x00' + b'\x00'  # no constant buffer indices, no attributes
    b += i32(1) + b'\x03\x07' + st('Texture') + st('') + i32(0) + b'\x00\x00' + i32(0) + i32(0)
    b += i32(1) + st('Main') + i32(0) + i32(1) + st('P0') + i32(0) + i32(-1) + i32(0) + b'\x00\x00\x00'
    return b + b'MGFX'

for n, (name, glsl) in enumerate(FX.items()):
    m = mgfx(0x43430100 + n, glsl)
    xnb(name, 'EffectReader', i32(len(m)) + m)

# Sounds: 0.15 s of silence, 16-bit PCM mono 22050 Hz.
RATE, MS = 22050, 150
pcm = bytes(RATE * MS // 1000 * 2)
wfx = struct.pack('<HHIIHHH', 1, 1, RATE, RATE * 2, 2, 16, 0)
for name in ('plate doorOpen doorClose playerDeath crateDestroy teleporter winCheer conveyor '
             'laser laserStart sensor piston spike reset message').split():
    xnb(name, 'SoundEffectReader', i32(len(wfx)) + wfx + i32(len(pcm)) + pcm + i32(0) + i32(0) + i32(MS))
