// Writes the blank placeholder content into src/Content: PNG textures, and XNB models, effects and
// sounds in MonoGame 3.8.3's layouts (ModelReader, EffectReader + MGFX v10 for OpenGL,
// SoundEffectReader, and the game's SkinnedModel.SkinningDataReader for the character models' Tag).
// Run from the repository root: dotnet run --project tools/XnbPlaceholders [outputDir]
using System.IO.Compression;
using System.Numerics;
using System.Text;

string dir = args.Length > 0 ? args[0] : "src/Content";
const string ModelReader = "Microsoft.Xna.Framework.Content.ModelReader";
const string StringReader = "Microsoft.Xna.Framework.Content.StringReader";
const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader";
Directory.CreateDirectory(dir);

// Textures: 1x1 transparent, except "blank" (1x1 white, used to fade the screen).
string[] textures =
{
    "background", "principalmenu", "botonovaladoderechaencima", "botoncuadradoencima", "botonovaladoizquierdaencima",
    "purchase", "personajemenu", "xboxControllerButtonGuideOne", "xboxControllerButtonGuideTwo",
    "xboxControllerButtonGuideThree", "xboxControllerButtonGuideFour", "botonPersonaje0", "botonPersonaje1",
    "botonPersonaje2", "press_START", "creditsScreen", "punto2", "punto3", "punto5", "cartel_puntos_round",
    "fondo_round", "fondo_vs", "cartelDrawMatch", "tiebreak", "winner", "gradient", "helpScreen",
    "explosion", "smoke", "fire",
};
foreach (string name in textures.Concat(Enumerable.Range(0, 10).SelectMany(i => new[] { "ag" + i, "r" + i })))
    File.WriteAllBytes(Path.Combine(dir, name + ".png"), Png(0, 0, 0, 0));
File.WriteAllBytes(Path.Combine(dir, "blank.png"), Png(255, 255, 255, 255));

// Plain models: one root bone, no meshes.
string[] models = { "marcador", "roundMark", "fondo_marcador", "fence", "disc", "landingMarker" };
foreach (string name in models.Concat(Enumerable.Range(0, 10).SelectMany(i => new[] { i + "", "v" + i })))
    Xnb(name, w => Model(w, new[] { "Root" }, new[] { -1 }, null), ModelReader, StringReader);

// Character models: a small skeleton (parents before children) with the bones Character looks up.
Character("ogrito", new[] { "Root", "D_antebrazo", "R_Hand", "D_femur", "Iz_femur" }, new[] { -1, 0, 1, 0, 0 });
Character("tioandacorre", new[] { "Root", "D_antebrazo01", "D_mano" }, new[] { -1, 0, 1 });
Character("tiaanimacion", new[] { "Root", "D_antebrazo01", "D_mano" }, new[] { -1, 0, 1 });

// Effects: every parameter the game sets; the shaders place each vertex outside the clip volume.
Xnb("GaussianBlur", w => Effect(w, "GaussianBlur", "Blur",
    new Param("SceneTex", 3, 7, 0, 0), new Param("SampleOffsets", 1, 3, 1, 4, 5), new Param("SampleWeights", 0, 3, 1, 1, 5)), EffectReader);
Xnb("ParticleEffect", w => Effect(w, "ParticleEffect", "Particles",
    new Param("View", 2, 3, 4, 4), new Param("Projection", 2, 3, 4, 4), new Param("Texture", 3, 7, 0, 0)), EffectReader);

// Sounds: 0.1 s of silence, 16-bit mono PCM at 22050 Hz.
foreach (string name in new[] { "supershotlaunch", "Tank_Fire", "roll", "menuMusic" })
    Xnb(name, Sound, "Microsoft.Xna.Framework.Content.SoundEffectReader");

static byte[] Png(byte r, byte g, byte b, byte a)
{
    var png = new MemoryStream();
    png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
    // IHDR: width 1, height 1, 8 bits per channel, RGBA.
    Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
    var pixels = new MemoryStream();
    using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        z.Write(new byte[] { 0, r, g, b, a });
    Chunk(png, "IDAT", pixels.ToArray());
    Chunk(png, "IEND", Array.Empty<byte>());
    return png.ToArray();
}

static void Chunk(Stream s, string type, byte[] data)
{
    byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
    uint crc = ~0u;
    foreach (byte x in body)
    {
        crc ^= x;
        for (int k = 0; k < 8; k++)
            crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
    }
    s.Write(BigEndian((uint)data.Length));
    s.Write(body);
    s.Write(BigEndian(~crc));
}

static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

// An XNB file for DesktopGL, uncompressed, with the readers each kind of content uses.
void Xnb(string name, Action<BinaryWriter> content, params string[] readers)
{
    var body = new MemoryStream();
    var w = new BinaryWriter(body);
    w.Write7BitEncodedInt(readers.Length);
    foreach (string reader in readers)
    {
        w.Write(reader);
        w.Write(0);
    }
    w.Write7BitEncodedInt(0);   // shared resources
    w.Write7BitEncodedInt(1);   // the asset, read by reader 1
    content(w);
    w.Flush();

    var file = new BinaryWriter(File.Create(Path.Combine(dir, name + ".xnb")));
    file.Write(Encoding.ASCII.GetBytes("XNBd"));
    file.Write((byte)5);        // XNB version
    file.Write((byte)0);        // flags: not compressed
    file.Write((int)body.Length + 10);
    file.Write(body.ToArray());
    file.Close();
}

// ModelReader: bones (name, transform), hierarchy (parent, children), no meshes, root bone, Tag.
static void Model(BinaryWriter w, string[] bones, int[] parents, Action<BinaryWriter> tag)
{
    w.Write((uint)bones.Length);
    for (int i = 0; i < bones.Length; i++)
    {
        w.Write7BitEncodedInt(2);   // StringReader
        w.Write(bones[i]);
        WriteMatrix(w, BindPose(i, parents));
    }
    for (int i = 0; i < bones.Length; i++)
    {
        w.Write((byte)(parents[i] + 1));
        int[] children = Enumerable.Range(0, bones.Length).Where(c => parents[c] == i).ToArray();
        w.Write((uint)children.Length);
        foreach (int c in children)
            w.Write((byte)(c + 1));
    }
    w.Write(0);                     // meshes
    w.Write((byte)1);               // root bone: bone 0
    if (tag == null)
        w.Write7BitEncodedInt(0);
    else
    {
        w.Write7BitEncodedInt(3);   // SkinningDataReader
        tag(w);
    }
}

// A bone's rest pose relative to its parent: the root at the origin, each child 10 units along X.
static Matrix4x4 BindPose(int bone, int[] parents) =>
    parents[bone] < 0 ? Matrix4x4.Identity : Matrix4x4.CreateTranslation(10, 0, 0);

// Character model whose Tag is SkinningData with a "Take 001" clip of frames 0..270 at 24 fps
// (the ranges reach frame 262), one keyframe per bone per frame: each child bone swings a little.
void Character(string name, string[] bones, int[] parents)
{
    Xnb(name, w => Model(w, bones, parents, t =>
    {
        t.Write(bones.Length);
        var world = new Matrix4x4[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            world[i] = BindPose(i, parents) * (parents[i] < 0 ? Matrix4x4.Identity : world[parents[i]]);
            Matrix4x4.Invert(world[i], out Matrix4x4 inverse);
            t.Write(bones[i]);
            t.Write(parents[i]);
            WriteMatrix(t, BindPose(i, parents));
            WriteMatrix(t, inverse);
        }
        t.Write(1);
        t.Write("Take 001");
        const int frames = 271;
        t.Write(frames * bones.Length);
        for (int f = 0; f < frames; f++)
            for (int i = 0; i < bones.Length; i++)
            {
                t.Write(i);
                t.Write(TimeSpan.FromSeconds(f / 24.0).Ticks);
                WriteMatrix(t, Matrix4x4.CreateRotationZ(0.2f * MathF.Sin(f * MathF.PI / 12)) * BindPose(i, parents));
            }
    }), ModelReader, StringReader, "SkinnedModel.SkinningDataReader, SkinningSample");
}

static void WriteMatrix(BinaryWriter w, Matrix4x4 m)
{
    for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
            w.Write(m[r, c]);
}

// EffectReader: the MGFX blob (header, no constant buffers, two GLSL shaders, parameters, one
// technique with one pass), closed by the MGFX signature.
static void Effect(BinaryWriter w, string name, string technique, params Param[] parameters)
{
    var mgfx = new MemoryStream();
    var m = new BinaryWriter(mgfx);
    m.Write(Encoding.ASCII.GetBytes("MGFX"));
    m.Write((byte)10);              // MGFX version
    m.Write((byte)0);               // profile: OpenGL
    m.Write(name.Aggregate(17, (h, c) => h * 31 + c));  // effect key (effects are cached by it)
    m.Write(0);                     // constant buffers
    m.Write(2);                     // shaders
    Shader(m, true, "attribute vec4 vs_v0;\nvoid main() { gl_Position = vec4(vs_v0.xy, 2.0, 1.0); }\n");
    Shader(m, false, "void main() { discard; }\n");
    m.Write(parameters.Length);
    foreach (Param p in parameters)
        p.Write(m);
    m.Write(1);                     // techniques
    m.Write(technique);
    m.Write(0);                     // annotations
    m.Write(1);                     // passes
    m.Write("P0");
    m.Write(0);                     // annotations
    m.Write(0);                     // vertex shader index
    m.Write(1);                     // pixel shader index
    m.Write(false);                 // no blend, depth or rasterizer state
    m.Write(false);
    m.Write(false);
    m.Write(Encoding.ASCII.GetBytes("MGFX"));
    m.Flush();
    w.Write((int)mgfx.Length);
    w.Write(mgfx.ToArray());
}

static void Shader(BinaryWriter m, bool vertex, string glsl)
{
    m.Write(vertex);
    m.Write(glsl.Length);
    m.Write(Encoding.ASCII.GetBytes(glsl));
    m.Write((byte)0);               // samplers
    m.Write((byte)0);               // constant buffers
    m.Write((byte)(vertex ? 1 : 0));
    if (vertex)
    {
        m.Write("vs_v0");           // attribute name
        m.Write((byte)0);           // VertexElementUsage.Position
        m.Write((byte)0);           // usage index
        m.Write((short)0);          // location
    }
}

// SoundEffectReader: WAVEFORMATEX, data, loop start and length, duration in ms.
static void Sound(BinaryWriter w)
{
    const int rate = 22050, samples = rate / 10;
    w.Write(18);
    w.Write((short)1);              // PCM
    w.Write((short)1);              // mono
    w.Write(rate);
    w.Write(rate * 2);              // bytes per second
    w.Write((short)2);              // block align
    w.Write((short)16);             // bits per sample
    w.Write((short)0);
    w.Write(samples * 2);
    w.Write(new byte[samples * 2]);
    w.Write(0);
    w.Write(samples);
    w.Write(100);
}

/// <summary>An MGFX effect parameter: class (0 scalar, 1 vector, 2 matrix, 3 object), type (3 float,
/// 7 Texture2D), rows, columns and, for arrays, the element count.</summary>
record Param(string Name, byte Class, byte Type, byte Rows, byte Columns, int Elements = 0)
{
    public void Write(BinaryWriter m)
    {
        m.Write(Class);
        m.Write(Type);
        m.Write(Name);
        m.Write("");                // semantic
        m.Write(0);                 // annotations
        m.Write(Rows);
        m.Write(Columns);
        m.Write(Elements);
        for (int i = 0; i < Elements; i++)
            (this with { Name = "", Elements = 0 }).Write(m);
        m.Write(0);                 // struct members
        if (Elements == 0 && Type == 3)
            m.Write(new byte[Rows * Columns * 4]);
    }
}
