#!/usr/bin/env python3
"""Builds the placeholder content under Content/: textures drawn with ImageMagick and built by
dotnet-mgcb 3.8.3 (LZ4-compressed .xnb), the SpriteFonts of Content/fonts/*.spritefont, and silent
SoundEffect .xnb files written directly.  Run from the repository root:
  dotnet tool install dotnet-mgcb --version 3.8.3 --tool-path /tmp/mgcb; python3 tools/content.py"""
import glob, os, shutil, struct, subprocess

MGCB, SRC, OUT = os.environ.get('MGCB', '/tmp/mgcb/mgcb'), '/tmp/content-src', os.path.abspath('Content')
GREY, DARK, PALE = '#dcdcdc', '#8c8c8c', '#f4f4f4'
LANGS = ['fr', 'en', 'de', 'es', 'it']
PORTRAIT = (1080, 1920)

def circles(cs):  # [(x, y, r, colour)]
    return sum((['-fill', c, '-draw', 'circle %g,%g %g,%g' % (x, y, x, y + r)] for x, y, r, c in cs), [])

def flat(colour=GREY):
    return lambda w, h: ['xc:' + colour]

def disc(colour=GREY):
    return lambda w, h: ['xc:none'] + circles([(w / 2 - .5, h / 2 - .5, w / 2 - 1, colour)])

def corner(w, h):  # opaque outside the quarter circle: the stencil cuts the bubble's corner
    return ['xc:white', '-alpha', 'set', '-channel', 'A', '-fx', 'hypot(i+.5-w,j+.5-h)>w?1:0', '+channel']

def labelled(name, colour='#cfd8dc'):  # a flat picture showing its own name
    return lambda w, h: ['xc:' + colour, '-font', 'DejaVu-Sans', '-pointsize', '64', '-fill', DARK,
                         '-gravity', 'north', '-annotate', '+0+%d' % (h // 5), name]

def line(points, colour=GREY):  # a stroked polyline: ticks, chevrons
    return lambda w, h: ['xc:none', '-stroke', colour, '-strokewidth', '5', '-fill', 'none',
                         '-draw', 'stroke-linecap round stroke-linejoin round polyline ' + points]

def silhouette(w, h):
    return ['xc:none'] + circles([(w / 2, h * .47, w * .2, PALE)]) + \
        ['-draw', 'ellipse %d,%d %d,%d 180,360' % (w / 2, h, w / 2, h * .34)]

def typebox(w, h):  # 24 frames of 64: three dots, a brighter one moving every 8 frames
    return ['xc:none'] + circles([(f * 64 + 16 + 16 * k, 32, 6, 'rgba(255,255,255,%g)' % (1 if k == f // 8 else .4))
                                  for f in range(24) for k in range(3)])

def emojis(w, h):  # 6x7 cells of 64
    return ['xc:none'] + circles([(c * 64 + 31.5, r * 64 + 31.5, 28, 'hsl(%d,70%%,70%%)' % ((r * 6 + c) * 8))
                                  for r in range(7) for c in range(6)])

TEXTURES = {
    '1x1': ((1, 1), flat('white')), 'masks/corner3': ((3, 3), corner), 'masks/corner25': ((25, 25), corner),
    'emojis/emoji64': ((384, 448), emojis), 'pictos/typebox': ((1536, 64), typebox),
    'medaillon': ((128, 128), disc(PALE)), 'pictos/credits_ligneTitre': ((300, 4), flat('white')),
    'pictos/header_statusConnected': ((32, 32), disc('#4caf50')), 'pictos/header_statusBusy': ((32, 32), disc('#ff9800')),
    'pictos/header_statusOffline': ((32, 32), disc('#9e9e9e')), 'pictos/header_map_glow': ((96, 96), disc('#fff59d')),
    'pictos/conv_messageSend': ((48, 32), line('5,16 17,27 43,5')),
    'pictos/conv_messageRead': ((48, 32), line('5,16 17,27 43,5', '#64b5f6')),
    'pictos/conv_date-chevron': ((32, 20), line('3,3 16,16 29,3')), 'pictos/photo_download': ((96, 96), disc('white')),
    'pictos/credits_logos': ((900, 200), flat(GREY)), 'pictos/credits_inkLogo': ((320, 120), flat(GREY)),
    'pictos/credits_monogameLogo': ((912, 200), flat(GREY)),
    'intro/EvneVel': ((363, 160), flat(GREY)), 'intro/Logo_FIGS': ((384, 160), flat(GREY)),
    # The intro's second card widens Logo_Obnotra and CNC to 3/4 of the screen: kept flat, so that the
    # texts above them show with either font size.
    'intro/arte_logo': ((480, 120), flat(GREY)), 'intro/Logo_Obnotra': ((640, 120), flat(GREY)),
    'intro/CNC': ((720, 100), flat(GREY)), 'intro/03_ciel': (PORTRAIT, flat('#607d8b')),
    'intro/02_forteresse': (PORTRAIT, flat('#546e7a')), 'intro/01_ruines': ((1080, 2414), flat('#455a64')),
    'intro/ecran_titre': (PORTRAIT, flat('#546e7a')), 'selfies/fg/nour': (PORTRAIT, silhouette),
}
for name in ['header_settings', 'header_map', 'option_arrowBack', 'photo_arrowClose', 'conv_scrollDown',
             'conv_playVocal', 'conv_pauseVocal', 'conv_sendMessage']:
    TEXTURES['pictos/' + name] = ((96, 96), disc())
TEXTURES['pictos/conv_sendMessage_on'] = ((96, 96), disc('white'))
for name in ['text', 'selfie', 'smiley']:  # footer buttons: locked dark, off grey, on white
    for suffix, colour in [('_locked', DARK), ('', GREY), ('_on', 'white')]:
        TEXTURES['pictos/conv_%s%s' % (name, suffix)] = ((96, 96), disc(colour))
for lang in LANGS:  # text overlays: transparent
    TEXTURES['intro/texte_disclaimer_' + lang] = (PORTRAIT, flat('none'))
    TEXTURES['intro/titleScreen_texte_' + lang] = (PORTRAIT, flat('none'))


def extra():  # `content-name | WxH | who` lines of the helpers' list (received pictures, selfies and more)
    for line in open('/work/notes/textures-needed.txt') if os.path.exists('/work/notes/textures-needed.txt') else []:
        parts = [p.strip() for p in line.split('|')]
        if len(parts) >= 2 and 'x' in parts[1] and parts[0] not in TEXTURES:
            w, h = map(int, parts[1].lower().split('x'))
            name = parts[0]
            TEXTURES[name] = ((w, h), silhouette if name.startswith('selfies/fg/') else labelled(name[8:])
                              if name.startswith('selfies/') else disc('white') if 'disc' in line else flat(GREY))

def textures():
    os.makedirs(os.path.join(SRC, 'fonts'))
    os.makedirs('/tmp/content-obj', exist_ok=True)
    lines = ['/outputDir:' + OUT, '/intermediateDir:/tmp/content-obj', '/platform:DesktopGL', '/compress:True']
    for name, ((w, h), draw) in sorted(TEXTURES.items()):
        png = os.path.join(SRC, name + '.png')
        os.makedirs(os.path.dirname(png), exist_ok=True)
        subprocess.check_call(['convert', '-size', '%dx%d' % (w, h)] + draw(w, h) + ['PNG32:' + png])
        lines += ['/importer:TextureImporter', '/processor:TextureProcessor', '/processorParam:PremultiplyAlpha=True',
                  '/processorParam:TextureFormat=Color', '/build:%s.png' % name]
    for font in glob.glob(os.path.join(OUT, 'fonts', '*.spritefont')):
        shutil.copy(font, os.path.join(SRC, 'fonts'))
        lines += ['/importer:FontDescriptionImporter', '/processor:FontDescriptionProcessor',
                  '/processorParam:TextureFormat=Color', '/build:fonts/' + os.path.basename(font)]
    open(os.path.join(SRC, 'content.mgcb'), 'w').write('\n'.join(lines) + '\n')
    subprocess.check_call([MGCB, '/@:content.mgcb'], cwd=SRC)

SOUNDS = ['snd__UI_validate_merged', 'snd__statut_away', 'snd__statut_busy', 'snd__message_in', 'snd__message_out',
          'snd__tick_txt_1', 'snd__tick_txt_2', 'snd__photo_download']

def xnb_string(s):
    return bytes([len(s)]) + s.encode()

def sound(path, ms=100, rate=44100):  # SoundEffect .xnb: WAVEFORMATEX, PCM data, loop start/length, duration
    samples = rate * ms // 1000
    fmt = struct.pack('<HHIIHHH', 1, 1, rate, rate * 2, 2, 16, 0)
    body = b'\x01' + xnb_string('Microsoft.Xna.Framework.Content.SoundEffectReader') + struct.pack('<i', 0) + b'\x00\x01'
    body += struct.pack('<I', len(fmt)) + fmt + struct.pack('<I', samples * 2) + bytes(samples * 2)
    body += struct.pack('<iii', 0, samples, ms)
    open(path, 'wb').write(b'XNBd\x05\x00' + struct.pack('<I', len(body) + 10) + body)

if __name__ == '__main__':
    shutil.rmtree(SRC, ignore_errors=True)
    extra()
    textures()
    os.makedirs(os.path.join(OUT, 'sfx'), exist_ok=True)
    for name in SOUNDS:
        sound(os.path.join(OUT, 'sfx', name + '.xnb'))
