#!/usr/bin/python3
"""Writes the placeholder 2D content under src/Content/: one flat-colour PNG (or frame, FRAMES) for every
texture the game loads (MonoGame's ContentManager loads a .png when there is no .xnb), and the bitmap-font
sheets that Font.cs reads, drawn from DejaVu Sans Bold. Needs Debian's python3-pil and
fonts-dejavu-core. Output is deterministic; run it again after Maps/EntityTemplates.txt changes."""
import os, re
from PIL import Image, ImageDraw, ImageFont

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src')
CONTENT = os.path.join(ROOT, 'Content')
TTF = '/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf'
RGB = {'black': (0, 0, 0), 'white': (255, 255, 255), 'red': (200, 40, 40), 'blue': (40, 80, 220),
       'green': (40, 170, 60), 'yellow': (230, 210, 40), 'orange': (240, 140, 30),
       'purple': (140, 60, 190), 'cyan': (40, 200, 210), 'teal': (40, 200, 210)}
ROCKS = 'red blue green yellow orange purple cyan grey'
# The grey rock is light so that the menus' selection rocks (UI/rock_grey) stand out from the mid-grey
# panels behind them; it stays grey, apart from white, and the HUD's 32x32 grey rock matches it.
LIGHT_GREY = (210, 210, 210)
# Frames drawn over what they mark (the HUD's next rock, the editor's hovered tile, button and chosen
# template) have a transparent middle; the editor's cursor is a frame in a colour no tile or button has.
FRAMES = {'Textures/UI/bracket': ((80, 60), (255, 255, 255)), 'Textures/Editor/tileselect': ((32, 32), (255, 255, 255)),
          'Textures/Editor/wideframe': ((400, 24), (255, 255, 255)), 'Textures/UI/cursor': ((32, 32), (255, 0, 255))}


def names(prefix, words):
    return [prefix + w for w in words.split()]


def templates_icons():
    """Icons named by the editor's template file (NAME ICON TOOLTIP keywords... 8-token entity)."""
    path = os.path.join(CONTENT, 'Maps', 'EntityTemplates.txt')
    if not os.path.exists(path):
        return []
    toks = []
    for line in open(path, encoding='utf-8-sig'):
        for m in re.finditer(r'"([^"]*)"?|(;)|([^\s";]+)', line):
            if m.group(2):
                break
            tok = m.group(1) if m.group(1) is not None else m.group(3)
            if tok != '[TEMPLATES]':
                toks.append(tok)
    if len(toks) > 1 and toks[0] == 'VERSION':
        toks = toks[2:]
    icons = []
    while len(toks) >= 4:
        icons.append(toks[1])
        i = 3
        while i < len(toks) and (toks[i] in ('Flat', 'FlatAlt', 'Pit', 'Wall', 'Stalagtite', 'NoDrop', 'Steam', 'Solid',
                                             'Singleton', 'PlacementAnywhere') or toks[i].startswith('UserParam')):
            i += 2 if toks[i].startswith('UserParam') else 1
        toks = toks[i + 8:]
    return icons


TEXTURES = (
    names('Textures/UI/', 'TitleBkg01 TitleBkg02 TitleBkg03 TitleBkg04 Player_Red Player_Blue Player_Reda Player_Bluea '
          'Minera Player_RedBig Player_BlueBig stone black floor rockthrower extralife save bracket Ready Fight Winner '
          'DynamiteStick Dynamite Ok Good Awesome Combo white White Black Player_Coop Pittile Steam stalagtite cursor')
    + names('Textures/UI/rock_', ROCKS) + [n + '32x32' for n in names('Textures/UI/Rock32x32/rock_', ROCKS)]
    + names('Textures/UI/Controller/', 'con_front_ortho con_front_ortho2')
    + names('Textures/UI/FrontEnd/', 'WalkieTalkie Back2Back Badge_Red Badge_Blue Badge_Select Badge_X Badge_Award '
            'Bkg_CaveIn_Greyscale Bkg_Miners_Color HowToPlay FinalScreen Title_CaveIn_Lg QuavaRen_Logo')
    + ['Textures/UI/FrontEnd/HowTo/How%02d' % i for i in range(1, 9)]
    + ['Textures/UI/FrontEnd/Try/Try%02d' % i for i in range(1, 4)]
    + ['Textures/UI/FrontEnd/Final/Final%02d' % i for i in range(1, 18)]
    + names('Textures/Sprites/', 'Smoke Crumble Help Ahhh Star Beam SWave Ring Ring2 1UP Nooo BlueGlow BlueShard Fuzz '
            'PushMe KickMe UseMe Exclamation Sick1 Sick2 Sick3')
    + names('Textures/', 'rock02-diffuse flat-normal rock02-normal Miner1 Miner2 Miner3 rockthrower rock-bump Helmet '
            'Dynamite Dynamite2 LightRay LightRay2 Wall_Grey rock_crumble diamond spec Black_Circle LocX '
            'Black_Circle_skull Beaker RockPush')
    + names('textures/', 'wall_grey toonlight toonlight2')
    + names('Textures/Editor/', 'tileselect wideframe exit save width height rockcolorbutton clearmap width2 height2')
    + ['Textures/Editor/' + icon.replace('\\', '/') for icon in templates_icons()])

SIZES = [(r'Bkg|TitleBkg|Back2Back|FinalScreen|HowToPlay|QuavaRen', (1280, 720)), (r'Title_CaveIn', (512, 256)),
         (r'/Try\d', (512, 288)), (r'/How\d', (612, 356)), (r'/Final\d', (600, 338)), (r'Controller', (512, 256)),
         (r'Player_\w+a$|Minera$', (32, 64)), (r'Big$|Badge|WalkieTalkie|Ready|Fight|Winner|Ok$|Good|Awesome|Combo',
                                              (128, 128)), (r'32x32', (32, 32))]


def texture(name):
    if name in FRAMES:
        size, colour = FRAMES[name]
        image = Image.new('RGBA', size, colour + (0,))
        ImageDraw.Draw(image).rectangle((0, 0, size[0] - 1, size[1] - 1), outline=colour + (255,), width=3)
        return image
    low = os.path.basename(name).lower()
    size = next((s for pat, s in SIZES if re.search(pat, name)), (16, 16))
    colour = next((RGB[c] for c in RGB if c in low), (128, 128, 128))
    if low.startswith('rock_grey'):
        colour = LIGHT_GREY
    if low.endswith('-normal'):
        colour = (128, 128, 255)  # a flat normal map points straight out
    return Image.new('RGBA', size, colour + (255,))


def font_sheets():
    """Sheets as Font.cs reads them: glyph i at x = i * width, rows wrapping at the sheet width."""
    src = open(os.path.join(ROOT, 'Font.cs'), encoding='utf-8').read()
    pat = r'new FontInfo\("fonts\\\\(\w+)", "((?:[^"\\]|\\.)*)",\s*(\d+),\s*(\d+),\s*(\d+),\s*(\d+),\s*(\d+)\)'
    sheets = {}
    for name, chars, _, spacing, _, cw, ch in re.findall(pat, src):
        chars = re.sub(r'\\(.)', r'\1', chars)
        spacing, cw, ch = int(spacing), int(cw), int(ch)
        box = min(spacing, cw)
        size = ch
        while sum(ImageFont.truetype(TTF, size).getmetrics()) > ch:  # the largest size whose lines fit a cell
            size -= 1
        font = ImageFont.truetype(TTF, size)
        top = (ch - sum(font.getmetrics())) // 2
        cols = 16
        sheet = Image.new('L', (cols * cw, -(-len(chars) // cols) * ch), 0)
        for i, c in enumerate(chars):
            left, _, right, _ = font.getbbox(c)
            glyph = Image.new('L', (max(right - left, 1), ch), 0)
            ImageDraw.Draw(glyph).text((-left, top), c, font=font, fill=255)
            if glyph.width > box:  # squeeze wide glyphs into the advance
                glyph = glyph.resize((box, ch), Image.LANCZOS)
            sheet.paste(glyph, ((i % cols) * cw + (box - glyph.width) // 2, (i // cols) * ch))
        # White glyphs stored premultiplied: colour = alpha, so transparent texels add nothing.
        sheets['fonts/' + name] = Image.merge('RGBA', (sheet, sheet, sheet, sheet))
    return sheets


def save(name, image):
    path = os.path.join(CONTENT, name + '.png')
    os.makedirs(os.path.dirname(path), exist_ok=True)
    image.save(path)


if __name__ == '__main__':
    for name in sorted(set(TEXTURES)):
        save(name, texture(name))
    for name, image in sorted(font_sheets().items()):
        save(name, image)
