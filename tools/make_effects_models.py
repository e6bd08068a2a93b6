#!/usr/bin/env python3
"""Writes the 3D placeholder content under src/Content/: the five effects (shaders/*.xnb) and the
models (Models/*.xnb), as MonoGame 3.8.3 DesktopGL reads them. Deterministic: same output each run.

Effects are MGFX version 10, OpenGL profile, each shader stored as GLSL text. The vertex shader
transforms by the matrices the game sets; the pixel shader outputs the texture colour times the
colour parameters. Models are one mesh, one part: a small box. Models/Miner carries a
SkinnedModel.SkinningData in its Tag (read by MonoGame's ReflectiveReader).
Run: python3 tools/make_effects_models.py
"""
import math
import os
import struct
import zlib

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Content')

# MonoGame enums
SCALAR, VECTOR, MATRIX, OBJECT = 0, 1, 2, 3
T_INT32, T_SINGLE, T_TEXTURE2D, T_TEXTURECUBE = 2, 3, 7, 9
POSITION, COLOR, TEXCOORD, NORMAL, BLENDINDICES, BLENDWEIGHT = 0, 1, 2, 3, 6, 7
F_VECTOR2, F_VECTOR3, F_VECTOR4, F_BYTE4 = 1, 2, 3, 5
MAX_BONES = 59  # size of the Bones array parameter


class Writer:
    """Little-endian writer with .NET BinaryWriter's string and 7-bit int encoding."""

    def __init__(self):
        self.b = bytearray()

    def raw(self, data):
        self.b += data

    def u8(self, v):
        self.b += struct.pack('<B', v)

    def boolean(self, v):
        self.u8(1 if v else 0)

    def i16(self, v):
        self.b += struct.pack('<h', v)

    def u16(self, v):
        self.b += struct.pack('<H', v)

    def i32(self, v):
        self.b += struct.pack('<i', v)

    def u32(self, v):
        self.b += struct.pack('<I', v)

    def i64(self, v):
        self.b += struct.pack('<q', v)

    def f32(self, *vs):
        for v in vs:
            self.b += struct.pack('<f', v)

    def int7(self, v):
        while v >= 0x80:
            self.u8((v & 0x7F) | 0x80)
            v >>= 7
        self.u8(v)

    def string(self, s):
        data = s.encode('utf-8')
        self.int7(len(data))
        self.b += data

    def matrix(self, m):
        for row in m:
            self.f32(*row)


def xnb(readers, write_body, shared_count=0):
    """An uncompressed DesktopGL .xnb: header, type readers, shared count, then the body."""
    w = Writer()
    w.int7(len(readers))
    for name in readers:
        w.string(name)
        w.i32(0)
    w.int7(shared_count)
    write_body(w)
    head = b'XNBd' + bytes([5, 0])
    return head + struct.pack('<i', len(head) + 4 + len(w.b)) + bytes(w.b)


# ----------------------------------------------------------------------------------------------
# Effects

class Param:
    def __init__(self, name, cls, typ, rows=1, cols=1, count=0, default=None):
        self.name, self.cls, self.typ, self.rows, self.cols = name, cls, typ, rows, cols
        self.count, self.default = count, default

    def write(self, w, name=None, element=False):
        w.u8(self.cls)
        w.u8(self.typ)
        w.string(self.name if name is None else name)
        w.string('')   # semantic
        w.i32(0)       # annotations
        w.u8(self.rows)
        w.u8(self.cols)
        if self.count and not element:
            w.i32(self.count)
            for _ in range(self.count):
                self.write(w, '', True)
        else:
            w.i32(0)
        w.i32(0)       # struct members
        if (element or not self.count) and self.typ in (T_INT32, T_SINGLE):
            values = self.default or [0.0] * (self.rows * self.cols)
            w.f32(*values)   # OpenGL: Bool and Int32 are stored as floats too


IDENTITY = [1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 0.0, 1.0]
WHITE = [1.0, 1.0, 1.0, 1.0]


def mat(name):
    return Param(name, MATRIX, T_SINGLE, 4, 4, default=IDENTITY)


def bones(name):
    return Param(name, MATRIX, T_SINGLE, 4, 4, count=MAX_BONES, default=IDENTITY)


def vec4(name, default=WHITE):
    return Param(name, VECTOR, T_SINGLE, 1, 4, default=default)


def vec3(name):
    return Param(name, VECTOR, T_SINGLE, 1, 3, default=[0.0, 0.0, 0.0])


def scalar(name, default=0.0, typ=T_SINGLE):
    return Param(name, SCALAR, typ, 1, 1, default=[default])


def tex2d(name):
    return Param(name, OBJECT, T_TEXTURE2D, 0, 0)


def texcube(name):
    return Param(name, OBJECT, T_TEXTURECUBE, 0, 0)


def registers(p):
    """vec4 registers a parameter takes in a uniform buffer."""
    if p.cls == MATRIX:
        return 4 * max(p.count, 1)
    return max(p.count, 1)


class Shader:
    """GLSL text plus what MonoGame binds: one uniform buffer (vs_/ps_uniforms_vec4), samplers,
    attributes. `uniforms` lists parameter names in buffer order; the GLSL reads them as
    U[register]."""

    def __init__(self, vertex, uniforms, source, attributes=(), samplers=()):
        self.vertex, self.uniforms, self.source = vertex, uniforms, source
        self.attributes, self.samplers = attributes, samplers


VS_END = """    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""

# mul(v, M) for an XNA matrix stored at register r (the buffer holds its columns).
MUL = """vec4 mul(vec4 v, int r)
{
    return vec4(dot(v, U[r]), dot(v, U[r + 1]), dot(v, U[r + 2]), dot(v, U[r + 3]));
}
"""

SKIN = """vec4 skin(vec4 p, int r)
{
    return mul(p, r + 4 * int(a_blendindices.x)) * a_blendweight.x
         + mul(p, r + 4 * int(a_blendindices.y)) * a_blendweight.y
         + mul(p, r + 4 * int(a_blendindices.z)) * a_blendweight.z
         + mul(p, r + 4 * int(a_blendindices.w)) * a_blendweight.w;
}
"""


def vs_head(nregs, attrs):
    lines = ['#define U vs_uniforms_vec4', 'uniform vec4 vs_uniforms_vec4[%d];' % nregs,
             'uniform vec4 posFixup;']
    lines += ['attribute vec4 %s;' % name for name, _, _ in attrs]
    return '\n'.join(lines) + '\n'


def ps_head(nregs, samplers):
    lines = ['#define U ps_uniforms_vec4', 'uniform vec4 ps_uniforms_vec4[%d];' % nregs]
    lines += ['uniform sampler2D %s;' % name for name, _ in samplers]
    return '\n'.join(lines) + '\n'


def make_vs(params, uniforms, attrs, body, extra=''):
    regs, r = {}, 0
    for name in uniforms:
        regs[name] = r
        r += registers(params[name])
    src = vs_head(r, attrs) + extra + MUL + (SKIN if 'Bones' in uniforms else '')
    src += 'void main()\n{\n' + body.format(**regs) + VS_END
    return Shader(True, uniforms, src, attrs)


def make_ps(params, uniforms, samplers, body, extra=''):
    regs, r = {}, 0
    for name in uniforms:
        regs[name] = r
        r += registers(params[name])
    src = ps_head(max(r, 1), samplers) + extra + 'void main()\n{\n' + body.format(**regs) + '}\n'
    return Shader(False, uniforms, src, samplers=samplers)


def effect_blob(params, shaders, techniques):
    """The MGFX blob: constant buffers, shaders, parameters, techniques."""
    index = {p.name: i for i, p in enumerate(params)}
    pmap = {p.name: p for p in params}
    cbuffers = []   # (glsl name, size, [(param index, offset)])
    shader_cb = []
    for s in shaders:
        entries, off = [], 0
        for name in s.uniforms:
            entries.append((index[name], off))
            off += 16 * registers(pmap[name])
        key = ('vs_uniforms_vec4' if s.vertex else 'ps_uniforms_vec4', off, tuple(entries))
        if not entries:
            shader_cb.append(None)
            continue
        if key not in cbuffers:
            cbuffers.append(key)
        shader_cb.append(cbuffers.index(key))
    w = Writer()
    w.i32(len(cbuffers))
    for name, size, entries in cbuffers:
        w.string(name)
        w.i16(size)
        w.i32(len(entries))
        for pi, off in entries:
            w.i32(pi)
            w.u16(off)
    w.i32(len(shaders))
    for s, cb in zip(shaders, shader_cb):
        w.boolean(s.vertex)
        code = s.source.encode('ascii')
        w.i32(len(code))
        w.raw(code)
        w.u8(len(s.samplers))
        for slot, (name, pname) in enumerate(s.samplers):
            w.u8(0)            # Sampler2D
            w.u8(slot)         # texture slot
            w.u8(slot)         # sampler slot
            w.boolean(False)   # no sampler state
            w.string(name)
            w.u8(index[pname])
        if cb is None:
            w.u8(0)
        else:
            w.u8(1)
            w.u8(cb)
        w.u8(len(s.attributes))
        for name, usage, usage_index in s.attributes:
            w.string(name)
            w.u8(usage)
            w.u8(usage_index)
            w.i16(0)
    w.i32(len(params))
    for p in params:
        p.write(w)
    w.i32(len(techniques))
    for name, vs, ps, *cull_none in techniques:
        w.string(name)
        w.i32(0)          # annotations
        w.i32(1)          # passes
        w.string('P0')
        w.i32(0)
        w.i32(vs)
        w.i32(ps)
        w.boolean(False)  # blend state
        w.boolean(False)  # depth-stencil state
        w.boolean(bool(cull_none))  # rasterizer state: only sprites set one, drawing both faces
        if cull_none:
            w.u8(0)           # CullMode.None
            w.f32(0.0)        # DepthBias
            w.u8(0)           # FillMode.Solid
            w.boolean(True)   # MultiSampleAntiAlias
            w.boolean(False)  # ScissorTestEnable
            w.f32(0.0)        # SlopeScaleDepthBias
    body = bytes(w.b)
    key = struct.unpack('<i', struct.pack('<I', zlib.crc32(body)))[0]
    return b'MGFX' + bytes([10, 0]) + struct.pack('<i', key) + body + b'MGFX'


def effect_xnb(params, shaders, techniques):
    blob = effect_blob(params, shaders, techniques)

    def body(w):
        w.int7(1)
        w.i32(len(blob))
        w.raw(blob)
    return xnb(['Microsoft.Xna.Framework.Content.EffectReader'], body)


A_POS = ('a_position', POSITION, 0)
A_UV = ('a_texcoord', TEXCOORD, 0)
A_COLOR = ('a_color', COLOR, 0)
A_BI = ('a_blendindices', BLENDINDICES, 0)
A_BW = ('a_blendweight', BLENDWEIGHT, 0)
VARY_UV = 'varying vec2 v_texcoord;\n'
VARY_UV_COLOR = 'varying vec2 v_texcoord;\nvarying vec4 v_color;\n'


def cave_effect():
    params = [mat('m_matrixW2S'), tex2d('m_textureDiffuse'), tex2d('m_textureToonLight'),
              vec4('m_caveColor'), vec4('m_colorAmbient'), vec4('m_colorPointLight'),
              vec4('m_positionPointLight', [0.0, 0.0, 0.0, 0.0]), scalar('m_radiusPointLight', 500.0),
              vec3('m_positionCamera'), texcube('m_textureShadow')]
    p = {x.name: x for x in params}
    vs = make_vs(p, ['m_matrixW2S'], [A_POS, A_UV, A_COLOR],
                 '    gl_Position = mul(a_position, {m_matrixW2S});\n'
                 '    v_texcoord = a_texcoord.xy;\n    v_color = a_color;\n', VARY_UV_COLOR)
    ps = make_ps(p, ['m_caveColor', 'm_colorAmbient', 'm_colorPointLight'],
                 [('ps_s0', 'm_textureDiffuse')],
                 '    vec4 c = texture2D(ps_s0, v_texcoord) * v_color * U[{m_caveColor}];\n'
                 '    c.rgb *= clamp(U[{m_colorAmbient}].rgb + U[{m_colorPointLight}].rgb, 0.0, 1.0);\n'
                 '    gl_FragColor = c;\n', VARY_UV_COLOR)
    return effect_xnb(params, [vs, ps], [('CaveRender', 0, 1)])


def shadow_effect():
    params = [scalar('xMaxDepth', 1.0), mat('xLightWorldView'), mat('xLightWorldViewProjection'),
              bones('Bones')]
    p = {x.name: x for x in params}
    vary = 'varying float v_depth;\n'
    static = ('    gl_Position = mul(a_position, {xLightWorldViewProjection});\n'
              '    v_depth = length(mul(a_position, {xLightWorldView}).xyz) / U[{xMaxDepth}].x;\n')
    skinned = ('    vec4 p = skin(a_position, {Bones});\n'
               '    gl_Position = mul(p, {xLightWorldViewProjection});\n'
               '    v_depth = length(mul(p, {xLightWorldView}).xyz) / U[{xMaxDepth}].x;\n')
    uniforms = ['xLightWorldView', 'xLightWorldViewProjection', 'xMaxDepth']
    vs = make_vs(p, uniforms, [A_POS], static, vary)
    vs_skinned = make_vs(p, uniforms + ['Bones'], [A_POS, A_BI, A_BW], skinned, vary)
    ps = make_ps(p, [], [], '    gl_FragColor = vec4(v_depth);\n', vary)
    return effect_xnb(params, [vs, vs_skinned, ps], [('ShadowMap', 0, 2), ('ShadowMapSkinned', 1, 2)])


def entity_effect():
    params = [mat('matrixL2W'), mat('matrixW2L'), mat('matrixW2S'), tex2d('textureDiffuse'),
              tex2d('textureNormal'), vec4('colorHue'), bones('Bones'), vec4('colorAmbient'),
              vec4('colorPointLight'), vec4('positionPointLight', [0.0, 0.0, 0.0, 0.0]),
              scalar('radiusPointLight', 500.0), tex2d('textureToonLight'), texcube('textureShadow'),
              vec3('cameraPos')]
    p = {x.name: x for x in params}
    out = '    v_texcoord = a_texcoord.xy;\n'
    vs = make_vs(p, ['matrixL2W', 'matrixW2S'], [A_POS, A_UV],
                 '    gl_Position = mul(mul(a_position, {matrixL2W}), {matrixW2S});\n' + out, VARY_UV)
    vs_skinned = make_vs(p, ['matrixL2W', 'matrixW2S', 'Bones'], [A_POS, A_UV, A_BI, A_BW],
                         '    gl_Position = mul(mul(skin(a_position, {Bones}), {matrixL2W}), {matrixW2S});\n'
                         + out, VARY_UV)
    lit = make_ps(p, ['colorHue', 'colorAmbient', 'colorPointLight'], [('ps_s0', 'textureDiffuse')],
                  '    vec4 c = texture2D(ps_s0, v_texcoord) * U[{colorHue}];\n'
                  '    c.rgb *= clamp(U[{colorAmbient}].rgb + U[{colorPointLight}].rgb, 0.0, 1.0);\n'
                  '    gl_FragColor = c;\n', VARY_UV)
    emissive = make_ps(p, ['colorHue'], [('ps_s0', 'textureDiffuse')],
                       '    gl_FragColor = texture2D(ps_s0, v_texcoord) * U[{colorHue}];\n', VARY_UV)
    techniques = [('Normal', 0, 2), ('NormalSkinned', 1, 2), ('NormalNormalMap', 0, 2),
                  ('EmissiveAdditive', 0, 3), ('EmissiveChannel', 0, 3), ('Additive', 0, 3),
                  ('Shiny', 0, 2), ('Emissive', 0, 3)]
    return effect_xnb(params, [vs, vs_skinned, lit, emissive], techniques)


def sprite_shaders(p, vs_uniforms, uv):
    vs = make_vs(p, vs_uniforms, [A_POS, A_COLOR, A_UV],
                 '    gl_Position = mul(a_position, {matrixL2S});\n'
                 '    v_texcoord = ' + uv + ';\n    v_color = a_color;\n', VARY_UV_COLOR)
    ps = make_ps(p, ['colorAmbient'], [('ps_s0', 'textureDiffuse')],
                 '    gl_FragColor = texture2D(ps_s0, v_texcoord) * v_color * U[{colorAmbient}];\n',
                 VARY_UV_COLOR)
    return [vs, ps]


def billboard_effect():
    params = [mat('matrixL2S'), tex2d('textureDiffuse'), vec4('colorAmbient'),
              scalar('intFrame', 0.0, T_INT32), scalar('floatFrameV', 1.0)]
    p = {x.name: x for x in params}
    # The sprite sheet's frames are stacked vertically: frame intFrame, each floatFrameV high.
    shaders = sprite_shaders(p, ['matrixL2S', 'intFrame', 'floatFrameV'],
                             'vec2(a_texcoord.x, (a_texcoord.y + U[{intFrame}].x) * U[{floatFrameV}].x)')
    return effect_xnb(params, shaders, [('Default', 0, 1, True)])


def particle_effect():
    params = [mat('matrixL2S'), tex2d('textureDiffuse'), vec4('colorAmbient')]
    p = {x.name: x for x in params}
    shaders = sprite_shaders(p, ['matrixL2S'], 'a_texcoord.xy')
    return effect_xnb(params, shaders, [('Default', 0, 1, True), ('DefaultWithFiltering', 0, 1, True)])


# ----------------------------------------------------------------------------------------------
# Models

R_MODEL = 'Microsoft.Xna.Framework.Content.ModelReader'
R_STRING = 'Microsoft.Xna.Framework.Content.StringReader'
R_VB = 'Microsoft.Xna.Framework.Content.VertexBufferReader'
R_VDECL = 'Microsoft.Xna.Framework.Content.VertexDeclarationReader'
R_IB = 'Microsoft.Xna.Framework.Content.IndexBufferReader'
R_BASICEFFECT = 'Microsoft.Xna.Framework.Content.BasicEffectReader'
SKIN_READERS = [
    'Microsoft.Xna.Framework.Content.ReflectiveReader`1[[SkinnedModel.SkinningData, SkinnedModel]]',
    'Microsoft.Xna.Framework.Content.DictionaryReader`2[[System.String, mscorlib],'
    '[SkinnedModel.AnimationClip, SkinnedModel]]',
    'Microsoft.Xna.Framework.Content.ReflectiveReader`1[[SkinnedModel.AnimationClip, SkinnedModel]]',
    'Microsoft.Xna.Framework.Content.TimeSpanReader',
    'Microsoft.Xna.Framework.Content.ListReader`1[[SkinnedModel.Keyframe, SkinnedModel]]',
    'Microsoft.Xna.Framework.Content.ReflectiveReader`1[[SkinnedModel.Keyframe, SkinnedModel]]',
    'Microsoft.Xna.Framework.Content.Int32Reader',
    'Microsoft.Xna.Framework.Content.MatrixReader',
    'Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Matrix, Microsoft.Xna.Framework]]',
    'Microsoft.Xna.Framework.Content.ListReader`1[[System.Int32, mscorlib]]',
]

# name: (min corner, max corner, skinned)
MODELS = {
    'Rock': ((-28, -28, -28), (28, 28, 28), False),
    'Miner': ((-45, 0, -30), (45, 180, 30), True),
    'RockThrower': ((-30, 0, -30), (30, 60, 30), True),
    'Collapse': ((-32, -32, -32), (32, 32, 32), False),
    'Cart': ((-30, 0, -24), (30, 40, 24), False),
    'Helmet': ((-12, 0, -12), (12, 12, 12), False),
    'Dynamite': ((-8, 0, -8), (8, 32, 8), False),
    'LightRay1': ((-8, 0, -8), (8, 128, 8), False),
    'LightRay2': ((-8, 0, -8), (8, 128, 8), False),
    'CaveExit': ((-36, 0, -36), (36, 64, 36), False),
    'PitTile': ((-36, -4, -36), (36, 0, 36), False),
    'Diamond': ((-16, -16, -16), (16, 16, 16), False),
    'Plane': ((-36, 0, -36), (36, 1, 36), False),
    'Beaker': ((-12, 0, -12), (12, 32, 12), False),
    'ShoePlus': ((-16, 0, -10), (16, 16, 10), False),
    'Clock': ((-16, -16, -16), (16, 16, 16), False),
    'DynamiteStick': ((-6, 0, -6), (6, 32, 6), False),
    'RockPush': ((-28, -28, -28), (28, 28, 28), False),
}

# (normal, u axis, v axis) with u x v = normal
FACES = [((1, 0, 0), (0, 0, -1), (0, 1, 0)), ((-1, 0, 0), (0, 0, 1), (0, 1, 0)),
         ((0, 1, 0), (1, 0, 0), (0, 0, -1)), ((0, -1, 0), (1, 0, 0), (0, 0, 1)),
         ((0, 0, 1), (1, 0, 0), (0, 1, 0)), ((0, 0, -1), (-1, 0, 0), (0, 1, 0))]


def box(lo, hi, skinned):
    """24 vertices (4 per face) and 36 16-bit indices, clockwise front faces as XNA draws them."""
    centre = [(a + b) / 2.0 for a, b in zip(lo, hi)]
    half = [(b - a) / 2.0 for a, b in zip(lo, hi)]
    verts, indices = Writer(), Writer()
    for f, (n, u, v) in enumerate(FACES):
        for su, sv in ((-1, -1), (1, -1), (1, 1), (-1, 1)):
            pos = [centre[i] + half[i] * (n[i] + su * u[i] + sv * v[i]) for i in range(3)]
            verts.f32(*pos)
            verts.f32(*[float(x) for x in n])
            verts.f32((su + 1) / 2.0, (1 - sv) / 2.0)
            if skinned:
                verts.raw(bytes([0, 0, 0, 0]))        # every vertex on bone 0
                verts.f32(1.0, 0.0, 0.0, 0.0)
        for i in (0, 2, 1, 0, 3, 2):
            indices.u16(f * 4 + i)
    elements = [(0, F_VECTOR3, POSITION), (12, F_VECTOR3, NORMAL), (24, F_VECTOR2, TEXCOORD)]
    if skinned:
        elements += [(32, F_BYTE4, BLENDINDICES), (36, F_VECTOR4, BLENDWEIGHT)]
    stride = 52 if skinned else 32
    radius = math.sqrt(sum(h * h for h in half))
    return elements, stride, bytes(verts.b), bytes(indices.b), centre, radius


def mat_mul(a, b):
    return [[sum(a[i][k] * b[k][j] for k in range(4)) for j in range(4)] for i in range(4)]


def translation(x, y, z):
    return [[1, 0, 0, 0], [0, 1, 0, 0], [0, 0, 1, 0], [x, y, z, 1]]


def rotation(axis, a):
    c, s = math.cos(a), math.sin(a)
    if axis == 'x':
        return [[1, 0, 0, 0], [0, c, s, 0], [0, -s, c, 0], [0, 0, 0, 1]]
    if axis == 'y':
        return [[c, 0, -s, 0], [0, 1, 0, 0], [s, 0, c, 0], [0, 0, 0, 1]]
    return [[c, s, 0, 0], [-s, c, 0, 0], [0, 0, 1, 0], [0, 0, 0, 1]]


BONE_COUNT = 12      # a chain up the body; the helmet light reads bone 10
BONE_STEP = 16.0
TICKS = 10000000     # TimeSpan ticks per second
# clip: (seconds, axis, swing of the upper bones in radians)
CLIPS = [('Idle', 1.0, 'z', 0.03), ('Walk', 1.0, 'x', 0.2), ('Push', 1.0, 'x', 0.1),
         ('Kick', 0.5, 'x', 0.3), ('Death', 1.0, 'z', 0.4), ('Wave', 1.0, 'z', 0.3),
         ('RockThrower_Idle', 1.0, 'y', 0.03), ('RockThrower_Left', 1.0, 'y', 0.2),
         ('RockThrower_Right', 1.0, 'y', -0.2)]


def write_skinning_data(w, idx):
    """SkinningData through ReflectiveReader: properties in declaration order, reference-typed
    values prefixed by their reader index."""
    bind = [translation(0, 0, 0)] + [translation(0, BONE_STEP, 0)] * (BONE_COUNT - 1)
    w.int7(idx['SkinningData'])
    w.int7(idx['Dictionary'])                       # AnimationClips
    w.i32(len(CLIPS))
    for name, seconds, axis, swing in CLIPS:
        w.int7(idx['String'])
        w.string(name)
        w.int7(idx['AnimationClip'])
        duration = int(seconds * TICKS)
        w.i64(duration)                             # Duration
        w.int7(idx['KeyframeList'])                 # Keyframes, sorted by time
        times = [0, duration // 2, duration]
        w.i32(len(times) * BONE_COUNT)
        for k, t in enumerate(times):
            angle = swing if k == 1 else 0.0
            for bone in range(BONE_COUNT):
                local = bind[bone] if bone == 0 else mat_mul(rotation(axis, angle), bind[bone])
                w.int7(idx['Keyframe'])
                w.i32(bone)                         # Bone
                w.i64(t)                            # Time
                w.matrix(local)                     # Transform
    w.int7(idx['MatrixList'])                       # BindPose
    w.i32(BONE_COUNT)
    for m in bind:
        w.matrix(m)
    w.int7(idx['MatrixList'])                       # InverseBindPose
    w.i32(BONE_COUNT)
    for bone in range(BONE_COUNT):
        w.matrix(translation(0, -BONE_STEP * bone, 0))
    w.int7(idx['IntList'])                          # SkeletonHierarchy
    w.i32(BONE_COUNT)
    for bone in range(BONE_COUNT):
        w.i32(bone - 1)


def model_xnb(lo, hi, skinned, tag):
    readers = [R_MODEL, R_STRING, R_VB, R_VDECL, R_IB, R_BASICEFFECT] + (SKIN_READERS if tag else [])
    names = ['Model', 'String', 'VertexBuffer', 'VertexDeclaration', 'IndexBuffer', 'BasicEffect',
             'SkinningData', 'Dictionary', 'AnimationClip', 'TimeSpan', 'KeyframeList', 'Keyframe',
             'Int32', 'Matrix', 'MatrixList', 'IntList']
    idx = {n: i + 1 for i, n in enumerate(names[:len(readers)])}
    elements, stride, vdata, idata, centre, radius = box(lo, hi, skinned)

    def body(w):
        w.int7(idx['Model'])
        w.u32(1)                        # bones
        w.int7(idx['String'])
        w.string('Root')
        w.matrix(translation(0, 0, 0))
        w.u8(0)                         # no parent
        w.u32(0)                        # no children
        w.i32(1)                        # meshes
        w.int7(idx['String'])
        w.string('Box')
        w.u8(1)                         # parent bone: Root
        w.f32(*centre)
        w.f32(radius)
        w.int7(0)                       # mesh tag
        w.i32(1)                        # parts
        w.i32(0)                        # vertex offset
        w.i32(24)                       # vertices
        w.i32(0)                        # start index
        w.i32(12)                       # primitives
        w.int7(0)                       # part tag
        w.int7(1)                       # shared resource 1: vertex buffer
        w.int7(2)                       # shared resource 2: index buffer
        w.int7(3)                       # shared resource 3: effect
        w.u8(1)                         # root bone
        if tag:
            write_skinning_data(w, idx)
        else:
            w.int7(0)
        # shared resources
        w.int7(idx['VertexBuffer'])
        w.i32(stride)
        w.i32(len(elements))
        for offset, fmt, usage in elements:
            w.i32(offset)
            w.i32(fmt)
            w.i32(usage)
            w.i32(0)
        w.u32(24)
        w.raw(vdata)
        w.int7(idx['IndexBuffer'])
        w.boolean(True)                 # 16-bit
        w.i32(len(idata))
        w.raw(idata)
        w.int7(idx['BasicEffect'])
        w.string('')                    # no texture
        w.f32(1, 1, 1)                  # diffuse
        w.f32(0, 0, 0)                  # emissive
        w.f32(0, 0, 0)                  # specular
        w.f32(16)                       # specular power
        w.f32(1)                        # alpha
        w.boolean(False)                # vertex colours
    return xnb(readers, body, 3)


def main():
    files = {
        'shaders/cave.xnb': cave_effect(),
        'shaders/shadow.xnb': shadow_effect(),
        'shaders/entity.xnb': entity_effect(),
        'shaders/billboard.xnb': billboard_effect(),
        'shaders/particle.xnb': particle_effect(),
    }
    for name, (lo, hi, skinned) in MODELS.items():
        files['Models/%s.xnb' % name] = model_xnb(lo, hi, skinned, name == 'Miner')
    for rel, data in files.items():
        path = os.path.join(OUT, rel)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, 'wb') as f:
            f.write(data)
        print(rel, len(data))


if __name__ == '__main__':
    main()
