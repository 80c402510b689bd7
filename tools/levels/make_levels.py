#!/usr/bin/env python3
"""Writes src/Levels/*.level in the format of LevelManager.GetLevelMap, reads each back and checks it.
A level: ASCII map (placed centred in the 32x16 map, wall all around it), object attributes
"x,y,facing[,colour]", wire nets (polylines "x,y x,y..", '|' between branches; each net gets its own
layer on a tile) and gates ("N2,4": N not, A and, O or, X xor, T toggle; output = the net that starts there)."""
import os, struct, zlib
TYPES = ('Door Plate Crate Player Goal Conveyor Spike Laser Detector MetalCrate InversePlayer WinBlock '
         'Teleporter Robot Piston LevelLink RobotSensor MessageBox Resetor').split()
KEY = dict(D='Door', o='Plate', C='Crate', P='Player', G='Goal', S='Spike', L='Laser', V='Detector', M='MetalCrate',
           I='InversePlayer', W='WinBlock', T='Teleporter', B='Robot', K='Piston', k='LevelLink', Y='RobotSensor',
           m='MessageBox', R='Resetor', **{c: 'Conveyor' for c in '^>v<'})
WIRED = set(TYPES) - {'Crate', 'Player', 'Goal', 'MetalCrate', 'InversePlayer'}
GATES = ' NAOXT'
DX, DY = (0, 1, 0, -1), (-1, 0, 1, 0)
LEVELS = {
 'title screen': (['#' * 25, '#' + '.' * 23 + '#', '#' + '.' * 10 + 'm' + '.' * 12 + '#', '#' + '.' * 23 + '#',
   '#...k.....k.....k.....k.#', '#' + '.' * 23 + '#', '#' * 25], '11,2,0,0', 'N10,2 N2,4',
   ['10,2 11,2', '2,4 4,4', '4,4 10,4', '10,4 16,4', '16,4 22,4']),
 '1 - first steps': (['#' * 12, '#m......#.o#', '#P..C..o#..#', '#.......D.G#', '#' * 12], '1,1,0,1', 'N0,1 O7,3',
   ['0,1 1,1', '7,3 8,3', '7,2 7,3', '10,1 11,1 11,4 7,4 7,3']),
 '2 - lasers': (['#' * 21, '######L########....m#', '#o.P..C...#####..G..#', '######V##D#####.....#',
   '#########.M........L#', '#' * 21], '6,1,2 19,4,3 19,1,0,2', 'T7,3 N20,4 N20,1',
   ['1,2 1,1 6,1', '6,3 7,3', '7,3 9,3', '20,4 19,4', '20,1 19,1']),
 '3 - mirror': (['#' * 18, '#P.C......S..D..G#', '#' * 18, '#####oI.C>>o######', '#' * 18], '', 'X10,2 A13,0 N10,4',
   ['5,3 5,2 10,2|5,2 5,0 13,0', '11,3 11,2 10,2|11,2 14,2 14,0 13,0|11,3 11,4 10,4', '10,2 10,1', '13,0 13,1',
    '10,4 10,3 9,3']),
 '4 - robots': (['#' * 22, '#o.R...' + '#' * 15, '#P.C..o##T..o###Y#W#m#', '#....T.####K##########',
   '#' * 11 + 'C' + '#' * 10, '#' * 11 + 'o#B......##', '#' * 22], '3,1,2 11,3,2 13,5,1,4 16,2,0,4 20,2,0,5', '',
   ['1,1 3,1', '6,2 6,3 5,3|6,2 9,2', '12,2 12,3 11,3', '11,5 11,6 14,6 14,5 13,5', '16,2 18,2', '18,2 20,2']),
}
LINKS = [n for n in LEVELS if n[0].isdigit()]

def build(rows, attrs, gates, nets):
    w, h = len(rows[0]), len(rows)
    ox, oy = (32 - w) // 2, (16 - h) // 2
    t = [[dict(w=0, c=0, o=-1, f=0, g=0, wall=True, d=None) for y in range(16)] for x in range(32)]
    at = {}
    for a in attrs.split():
        v = list(map(int, a.split(','))) + [0]
        at[v[0], v[1]] = v[2:4]
    links = iter(LINKS)
    for y, r in enumerate(rows):
        assert len(r) == w
        for x, ch in enumerate(r):
            c = t[x + ox][y + oy]
            c['wall'] = ch == '#'
            if ch in KEY:
                f, col = at.get((x, y), ('^>v<'.find(ch) % 4, 0))
                c.update(o=TYPES.index(KEY[ch]), f=f, c=col << 12, d=next(links) if ch == 'k' else None)
    gt = {(int(g[1:].split(',')[0]), int(g.split(',')[1])): GATES.index(g[0]) for g in gates.split()}
    lay = {}
    for n, net in enumerate(nets):
        for poly in net.split('|'):
            pts = [tuple(map(int, p.split(','))) for p in poly.split()]
            cells = [pts[0]]
            for (ax, ay), (bx, by) in zip(pts, pts[1:]):
                assert ax == bx or ay == by, poly
                while cells[-1] != (bx, by):
                    x, y = cells[-1]
                    cells.append((x + (bx > x) - (bx < x), y + (by > y) - (by < y)))
            for i, p in enumerate(cells):
                if (p, n) not in lay:
                    used = {l for (q, m), l in lay.items() if q == p}
                    if p in gt:
                        assert i in (0, len(cells) - 1), ('wire through gate', p)
                        free = [0] if i == 0 else [1, 2, 3]
                    else:
                        free = [0, 1, 2, 3]
                    lay[p, n] = min(set(free) - used)
                    t[p[0] + ox][p[1] + oy]['c'] |= (n % 8) << 3 * lay[p, n]
                for j in (i - 1, i + 1):
                    if 0 <= j < len(cells):
                        q = cells[j]
                        d = [(DX[k], DY[k]) for k in range(4)].index((q[0] - p[0], q[1] - p[1]))
                        t[p[0] + ox][p[1] + oy]['w'] |= 1 << (4 * lay[p, n] + d)
    for (x, y), g in gt.items():
        t[x + ox][y + oy]['g'] = g
    out = b''
    for x in range(32):
        for y in range(16):
            c = t[x][y]
            out += struct.pack('<HHbB', c['w'], c['c'], c['o'], (c['d'] is not None) | c['wall'] << 1 | c['g'] << 2 | c['f'] << 6)
            if c['d'] is not None:
                s = c['d'].encode()
                out += bytes([len(s)]) + s  # BinaryReader 7-bit length (< 128)
    z = zlib.compressobj(9, zlib.DEFLATED, -15)
    return z.compress(out) + z.flush()

def read(data):
    """Parse exactly as GetLevelMap: map[x][y] = (wire, color, objId, flags, objData)."""
    raw, i, m = zlib.decompress(data, -15), 0, [[None] * 16 for _ in range(32)]
    for x in range(32):
        for y in range(16):
            w, c, o, f = struct.unpack_from('<HHbB', raw, i)
            i += 6
            d = None
            if f & 1:
                n = raw[i]; d = raw[i + 1:i + 1 + n].decode(); i += 1 + n
            m[x][y] = (w, c, o, f, d)
    assert i == len(raw), 'trailing bytes'
    return m

def check(name, m):
    seen = set()
    for x in range(32):
        for y in range(16):
            w, c, o, f, d = m[x][y]
            g = f >> 2 & 15
            assert g < 6 and -1 <= o < len(TYPES), (name, x, y)
            dirs = [w >> 4 * l & 15 for l in range(4)]
            assert bin(w).count('1') == bin(dirs[0] | dirs[1] | dirs[2] | dirs[3]).count('1'), ('dir twice', name, x, y)
            for k in range(4):
                if w >> k & 0x1111:
                    nx, ny = x + DX[k], y + DY[k]
                    assert 0 <= nx < 32 and 0 <= ny < 16, ('wire off map', name, x, y)
                    assert m[nx][ny][0] >> ((k + 2) % 4) & 0x1111, ('unmatched wire', name, x, y, k)
            if g:
                seen.add(GATES[g])
                assert bin(dirs[0]).count('1') == 1 and all(bin(v).count('1') <= 1 for v in dirs[1:]), ('gate', name, x, y)
            if o >= 0:
                seen.add(TYPES[o])
                assert not f & 2, ('object on wall', name, x, y)
                assert w or TYPES[o] not in WIRED, ('object without wire', name, x, y, TYPES[o])
                assert (TYPES[o] == 'LevelLink') == (d is not None), (name, x, y)
                if d:
                    assert os.path.exists(os.path.join(DIR, d + '.level')), d
    return seen

DIR = os.path.join(os.path.dirname(os.path.abspath(__file__)), '../../src/Levels')
if __name__ == '__main__':
    os.makedirs(DIR, exist_ok=True)
    for n, spec in LEVELS.items():
        open(os.path.join(DIR, n + '.level'), 'wb').write(build(*spec))
    seen = set()
    for n in LEVELS:
        s = check(n, read(open(os.path.join(DIR, n + '.level'), 'rb').read()))
        assert n == 'title screen' or ('Player' in s and s & {'Goal', 'WinBlock'}), n
        seen |= s
    assert seen >= set(TYPES) | set(GATES[1:]), set(TYPES) | set(GATES[1:]) - seen
    print('wrote and checked', len(LEVELS), 'levels')
