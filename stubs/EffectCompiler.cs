// Stand-in for MonoGame's effect compiler (mgfxc), which needs Wine and Windows' D3DCompiler and
// so can't run on these machines. It packs an effect written in GLSL (Content/*.glsl) into
// MonoGame's OpenGL effect format (MGFX) inside an .xnb, for Content.Load<Effect>. Argon.csproj
// runs it as an inline build task.
//
// A .glsl file holds a "//@vertex" and/or a "//@pixel" section of GLSL 1.10. In a section:
//   //@param NAME 4x4 | NAME N | NAME N[COUNT]   a matrix, or a vector of N floats (an array of
//                                                COUNT), kept in the section's uniform array
//                                                vs_uniforms_vec4 / ps_uniforms_vec4, one vec4
//                                                register per vector and four per matrix
//   //@attribute NAME USAGE                      a vertex input, USAGE a VertexElementUsage
//   //@sampler NAME                              a sampler2D on texture slot 0
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class CompileGlslEffect : Task
{
    [Required]
    public ITaskItem[] Sources { get; set; }

    [Required]
    public string OutputDir { get; set; }

    class Param
    {
        public string Name;
        public int Class, Type, Rows, Columns, Elements;
    }

    class Stage
    {
        public bool IsVertex;
        public StringBuilder Glsl = new StringBuilder();
        public List<int> Params = new List<int>();
        public List<string[]> Attributes = new List<string[]>();
        public string Sampler;
    }

    public override bool Execute()
    {
        Directory.CreateDirectory(OutputDir);
        foreach (ITaskItem source in Sources)
        {
            string path = source.GetMetadata("FullPath");
            byte[] mgfx = Effect(File.ReadAllLines(path));
            File.WriteAllBytes(Path.Combine(OutputDir, Path.GetFileNameWithoutExtension(path) + ".xnb"), Xnb(mgfx));
        }
        return true;
    }

    static byte[] Effect(string[] lines)
    {
        List<Param> parameters = new List<Param>();
        List<Stage> stages = new List<Stage>();
        Stage stage = null;
        foreach (string line in lines)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string directive = words.Length > 0 && words[0].StartsWith("//@") ? words[0].Substring(3) : null;
            if (directive == "vertex" || directive == "pixel")
            {
                stage = new Stage { IsVertex = directive == "vertex" };
                stages.Add(stage);
            }
            else if (directive == "param")
            {
                stage.Params.Add(parameters.Count);
                parameters.Add(ParseParam(words[1], words[2]));
            }
            else if (directive == "attribute")
                stage.Attributes.Add(new[] { words[1], words[2] });
            else if (directive == "sampler")
                stage.Sampler = words[1];
            else if (stage != null)
                stage.Glsl.Append(line).Append('\n');
        }

        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Write((byte)11);
        w.Write((byte)0);
        w.Write(Hash(string.Join("\n", lines)));

        // One constant buffer for each stage with parameters.
        List<Stage> with_params = stages.FindAll(s => s.Params.Count > 0);
        w.Write(with_params.Count);
        foreach (Stage s in with_params)
        {
            w.Write(s.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
            int offset = 0;
            foreach (int p in s.Params)
                offset += Registers(parameters[p]) * 16;
            w.Write((short)offset);
            w.Write(s.Params.Count);
            offset = 0;
            foreach (int p in s.Params)
            {
                w.Write(p);
                w.Write((ushort)offset);
                offset += Registers(parameters[p]) * 16;
            }
        }

        foreach (Stage s in stages)
            if (s.Sampler != null)
                parameters.Add(new Param { Name = "Texture", Class = 3, Type = 7 });

        w.Write(stages.Count);
        int texture_param = parameters.Count - 1;
        foreach (Stage s in stages)
        {
            w.Write(s.IsVertex);
            w.Write("");
            w.Write("main");
            byte[] glsl = Encoding.UTF8.GetBytes(s.Glsl.ToString());
            w.Write(glsl.Length);
            w.Write(glsl);

            w.Write((byte)(s.Sampler != null ? 1 : 0));
            if (s.Sampler != null)
            {
                w.Write((byte)0); // 2D
                w.Write((byte)0); // texture slot
                w.Write((byte)0); // sampler slot
                w.Write(false);
                w.Write(s.Sampler);
                w.Write((byte)texture_param);
            }

            w.Write((byte)(s.Params.Count > 0 ? 1 : 0));
            if (s.Params.Count > 0)
                w.Write((byte)with_params.IndexOf(s));

            w.Write((byte)s.Attributes.Count);
            foreach (string[] attribute in s.Attributes)
            {
                w.Write(attribute[0]);
                w.Write((byte)(int)Enum.Parse(typeof(Usage), attribute[1]));
                w.Write((byte)0);
                w.Write((short)0);
            }
        }

        w.Write(parameters.Count);
        foreach (Param p in parameters)
            WriteParam(w, p, p.Name);

        w.Write(1);
        w.Write("Main");
        w.Write(0);
        w.Write(1);
        w.Write("P0");
        w.Write(0);
        w.Write(stages.FindIndex(s => s.IsVertex));
        w.Write(stages.FindIndex(s => !s.IsVertex));
        w.Write(false);
        w.Write(false);
        w.Write(false);

        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        return stream.ToArray();
    }

    enum Usage { Position, Color, TextureCoordinate, Normal }

    static Param ParseParam(string name, string shape)
    {
        Param p = new Param { Name = name, Type = 3 };
        int bracket = shape.IndexOf('[');
        if (bracket >= 0)
        {
            p.Elements = int.Parse(shape.Substring(bracket + 1, shape.Length - bracket - 2));
            shape = shape.Substring(0, bracket);
        }
        if (shape.Contains("x"))
        {
            p.Class = 2;
            p.Rows = int.Parse(shape.Split('x')[0]);
            p.Columns = int.Parse(shape.Split('x')[1]);
        }
        else
        {
            p.Class = 1;
            p.Rows = 1;
            p.Columns = int.Parse(shape);
        }
        return p;
    }

    // As MonoGame fills a constant buffer: a matrix takes one register per column, and every array
    // element at least one.
    static int Registers(Param p)
    {
        return (p.Class == 2 ? p.Columns : p.Rows) * Math.Max(1, p.Elements);
    }

    static void WriteParam(BinaryWriter w, Param p, string name)
    {
        w.Write((byte)p.Class);
        w.Write((byte)p.Type);
        w.Write(name);
        w.Write("");
        w.Write(0);
        w.Write((byte)p.Rows);
        w.Write((byte)p.Columns);
        w.Write(p.Elements);
        for (int i = 0; i < p.Elements; i++)
            WriteParam(w, new Param { Class = p.Class, Type = p.Type, Rows = p.Rows, Columns = p.Columns }, "");
        w.Write(0);
        if (p.Elements == 0 && p.Type == 3)
            for (int i = 0; i < p.Rows * p.Columns; i++)
                w.Write(0f);
    }

    // The device's effect cache tells effects apart by this key.
    static int Hash(string text)
    {
        int hash = unchecked((int)2166136261);
        foreach (char c in text)
            hash = unchecked((hash ^ c) * 16777619);
        return hash;
    }

    static byte[] Xnb(byte[] mgfx)
    {
        const string reader = "Microsoft.Xna.Framework.Content.EffectReader";
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write(Encoding.ASCII.GetBytes("XNBd"));
        w.Write((byte)5);
        w.Write((byte)0);
        w.Write(0); // file size, filled in below
        w.Write((byte)1); // type readers
        w.Write(reader);
        w.Write(0);
        w.Write((byte)0); // shared resources
        w.Write((byte)1); // the effect, read by reader 1
        w.Write(mgfx.Length);
        w.Write(mgfx);
        byte[] xnb = stream.ToArray();
        BitConverter.GetBytes(xnb.Length).CopyTo(xnb, 6);
        return xnb;
    }
}
