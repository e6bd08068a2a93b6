#!/usr/bin/python3
"""Writes the placeholder XACT audio that Sound.cs opens under src/Content/audio/: the settings
CaveIn.xgs (categories Default and Music), the wave banks CaveIn.xwb and Music.xwb (streaming) and
the sound bank CaveIn.xsb, in the layouts that MonoGame's AudioEngine, WaveBank and SoundBank read.

Every cue plays one short silent 16-bit PCM wave. The cue list is scanned: string literals in the
arguments of Sound.<method>(...) in src/*.cs, every "Music_..." literal in src/*.cs (CaveData.Save
writes Music_Puzzle; music may be picked from a table), and the music name (4th token of [HEADER])
of each map in src/Content/Maps/*.txt. Cues named Music_* are in category Music, the rest in
Default. MonoGame DesktopGL cannot play from a streaming wave bank (its PlatformCreateStream throws
NotImplementedException), so the music cues play the wave of CaveIn.xwb too, and Music.xwb is a
valid streaming bank with no waves. Output is deterministic; run it again after the maps or the
code's cue names change."""
import glob, os, re, struct

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src')
OUT = os.path.join(ROOT, 'Content', 'audio')
CATEGORIES = ['Default', 'Music']
RATE, SAMPLES = 22050, 2205  # 0.1 s, mono
VOLUME_0DB = 0xB4            # XACT's volume byte for 0 dB


TOKEN = re.compile(r'//[^\n]*|/\*.*?\*/|\'(?:[^\'\\\n]|\\.)+\'|@"((?:[^"]|"")*)"|"((?:[^"\\\n]|\\.)*)"', re.S)


def code_cues():
    cues = set()
    for path in sorted(glob.glob(os.path.join(ROOT, '*.cs'))):
        text = open(path, encoding='utf-8-sig', errors='replace').read()
        strings = []

        def mask(m):
            # comments and char literals go; each string becomes S<index>
            if m.group(1) is None and m.group(2) is None:
                return ' '
            strings.append(m.group(1) if m.group(1) is not None else m.group(2))
            return ' S%d ' % (len(strings) - 1)
        code = TOKEN.sub(mask, text)
        for m in re.finditer(r'\bSound\.\w+\s*\(', code):
            depth, i = 1, m.end()
            while depth and i < len(code):
                depth += {'(': 1, ')': -1}.get(code[i], 0)
                i += 1
            cues.update(strings[int(n)] for n in re.findall(r' S(\d+) ', code[m.end():i]))
        cues.update(s for s in strings if re.fullmatch(r'Music_\w+', s))
    return cues


def map_cues():
    """The 4th [HEADER] token of each map, split as CaveData.Load splits (space, tab, ';' comment,
    quoted strings)."""
    cues = set()
    for path in sorted(glob.glob(os.path.join(ROOT, 'Content', 'Maps', '*.txt'))):
        section, header = '[HEADER]', []
        for line in open(path, encoding='utf-8-sig', errors='replace'):
            for m in re.finditer(r'"([^"]*)"?|(;)|([^\s";]+)', line.rstrip('\r\n')):
                if m.group(2):
                    break
                tok = m.group(1) if m.group(1) is not None else m.group(3)
                if tok in ('[HEADER]', '[MAP]', '[TILEFLAGS]', '[ENTITY]', '[STRINGS]', '[TEMPLATES]'):
                    section = tok
                elif section == '[HEADER]':
                    header.append(tok)
        if len(header) > 3 and header[3]:
            cues.add(header[3])
    return cues


def xgs():
    """Settings: header, categories, category names; no variables, RPCs or DSP presets."""
    header = 77
    cats_offset = header
    names_offset = cats_offset + 10 * len(CATEGORIES)
    names = b''.join(n.encode('ascii') + b'\0' for n in CATEGORIES)
    end = names_offset + len(names)
    out = b'XGSF' + struct.pack('<HHHIIB', 0, 42, 0, 0, 0, 1)
    out += struct.pack('<7H', len(CATEGORIES), 0, 0x16, 0x16, 0, 0, 0)
    out += struct.pack('<11I', cats_offset, end, 0, 0, 0, 0, names_offset, end, 0, 0, 0)
    assert len(out) == header
    for name in CATEGORIES:
        # no instance limit (0xff), no fades, 0 dB, public (+ background music for Music)
        out += struct.pack('<BHHBHBB', 0xFF, 0, 0, 0, 0, VOLUME_0DB, 3 if name == 'Music' else 2)
    return out + names


def xwb(name, waves, streaming):
    """Wave bank (version 46): five segments (bank data, entry metadata, seek tables, entry names,
    wave data), 24-byte metadata entries, wave data aligned to 2048 bytes."""
    data_offset, meta_offset = 52, 52 + 84
    meta_len = 24 * len(waves)
    play_offset = (meta_offset + meta_len + 2047) // 2048 * 2048
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, 22050 Hz, align 2, 16 bit
    meta, play, pos = b'', b'', 0
    for wave in waves:
        meta += struct.pack('<IIIIII', (len(wave) // 2) << 4, fmt, pos, len(wave), 0, 0)
        play += wave
        pos += len(wave)
    out = b'WBND' + struct.pack('<II', 46, 44)
    out += struct.pack('<10I', data_offset, 84, meta_offset, meta_len, 0, 0, 0, 0,
                       play_offset if waves else 0, len(play))
    out += struct.pack('<II', 1 if streaming else 0, len(waves))
    out += name.encode('ascii').ljust(64, b'\0')
    out += struct.pack('<iii', 24, 64, 2048)
    out += meta
    return out.ljust(play_offset, b'\0') + play if waves else out


def xsb(cues, bank):
    """Sound bank: one wave bank name, one simple cue per name, each with a simple sound (its
    category, 0 dB, track 0 of wave bank 0)."""
    header = 74
    banks_offset = header
    names = b''.join(c.encode('ascii') + b'\0' for c in cues)
    names_offset = banks_offset + 64
    cues_offset = names_offset + len(names)
    sounds_offset = cues_offset + 5 * len(cues)
    out = b'SDBK' + struct.pack('<HHHIIB', 0, 43, 0, 0, 0, 1)
    out += struct.pack('<HHHHBHHH', len(cues), 0, 0, len(cues), 1, len(cues), len(names), 0)
    out += struct.pack('<10I', cues_offset, 0, names_offset, 0, 0, 0, banks_offset, 0, 0,
                       sounds_offset)
    assert len(out) == header
    out += bank.encode('ascii').ljust(64, b'\0') + names
    for i in range(len(cues)):
        out += struct.pack('<BI', 0, sounds_offset + 12 * i)
    for cue in cues:
        category = CATEGORIES.index('Music' if cue.startswith('Music_') else 'Default')
        out += struct.pack('<BHBhBHHB', 0, category, VOLUME_0DB, 0, 0, 0, 0, 0)
    return out


def main():
    cues = sorted(code_cues() | map_cues())
    os.makedirs(OUT, exist_ok=True)
    files = {'CaveIn.xgs': xgs(),
             'CaveIn.xwb': xwb('CaveIn', [bytes(2 * SAMPLES)], False),
             'Music.xwb': xwb('Music', [], True),
             'CaveIn.xsb': xsb(cues, 'CaveIn')}
    for name, data in files.items():
        with open(os.path.join(OUT, name), 'wb') as f:
            f.write(data)
    print('%d cues: %s' % (len(cues), ' '.join(cues)))


if __name__ == '__main__':
    main()
