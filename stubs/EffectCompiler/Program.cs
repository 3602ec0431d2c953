// Replaces MonoGame's effect compiler (mgfxc), which needs Wine and a Windows DLL. It reads the
// project's effect sources and writes each as an XNB file holding a MonoGame MGFX effect for OpenGL
// (profile 0, version 10). It writes the container only: the GLSL goes in as written.
//
// An effect source holds these directive lines; every other line belongs to the shader above it:
//   #parameter float|float2|float3|float4|float4x4 Name[Count]   an effect parameter, Count optional
//   #vertex Name / #pixel Name                                    starts a GLSL shader
//   #include File                                                the text of File, beside the includer
//   #technique Name VertexShader PixelShader                      a technique of one pass
// Each parameter is its own constant buffer, uploaded as "uniform vec4 Name[n]" (a matrix takes four
// vec4s as MonoGame stores it, an array one vec4 an element); a shader uses the parameters that it
// declares so, beside MonoGame's own posFixup. Vertex inputs are named by their usage and index,
// e.g. "in vec4 POSITION0;".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EffectCompiler
{
    internal static class Program
    {
        private static readonly string[] Usages = { "POSITION", "COLOR", "TEXCOORD", "NORMAL" };

        private class Parameter
        {
            public string Name;
            public int Columns;
            public int Rows;
            public int Count;
        }

        private class Shader
        {
            public string Name;
            public bool IsVertex;
            public readonly StringBuilder Code = new StringBuilder();
        }

        /// <summary>
        /// Usage: EffectCompiler OutputFolder Source...
        /// </summary>
        private static int Main(string[] args)
        {
            Directory.CreateDirectory(args[0]);
            foreach (string source in args.Skip(1))
            {
                byte[] effect = Compile(source);
                File.WriteAllBytes(Path.Combine(args[0], Path.GetFileNameWithoutExtension(source) + ".xnb"), Xnb(effect));
            }
            return 0;
        }

        private static IEnumerable<string> ReadLines(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("#include "))
                    foreach (string included in ReadLines(Path.Combine(Path.GetDirectoryName(path), line.Substring(9).Trim())))
                        yield return included;
                else
                    yield return line;
            }
        }

        private static byte[] Compile(string path)
        {
            List<Parameter> parameters = new List<Parameter>();
            List<Shader> shaders = new List<Shader>();
            List<string[]> techniques = new List<string[]>();
            Shader shader = null;

            foreach (string line in ReadLines(path))
            {
                string[] words = line.Split(new[] { ' ', '\t', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words.Length > 0 ? words[0] : string.Empty)
                {
                    case "#parameter":
                        Match type = Regex.Match(words[1], @"^float(\d)?(?:x(\d))?$");
                        parameters.Add(new Parameter
                        {
                            Name = words[2],
                            Columns = type.Groups[1].Success ? int.Parse(type.Groups[1].Value) : 1,
                            Rows = type.Groups[2].Success ? int.Parse(type.Groups[2].Value) : 1,
                            Count = words.Length > 3 ? int.Parse(words[3]) : 0
                        });
                        break;
                    case "#vertex":
                    case "#pixel":
                        shader = new Shader { Name = words[1], IsVertex = words[0] == "#vertex" };
                        shaders.Add(shader);
                        break;
                    case "#technique":
                        techniques.Add(words);
                        break;
                    default:
                        if (shader != null)
                            shader.Code.AppendLine(line);
                        break;
                }
            }

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // Constant buffers: one a parameter, the parameter at offset 0.
            writer.Write(parameters.Count);
            for (int i = 0; i < parameters.Count; i++)
            {
                writer.Write(parameters[i].Name);
                writer.Write((short)(16 * parameters[i].Rows * Math.Max(1, parameters[i].Count)));
                writer.Write(1);
                writer.Write(i);
                writer.Write((ushort)0);
            }

            writer.Write(shaders.Count);
            foreach (Shader s in shaders)
            {
                string code = s.Code.ToString();
                writer.Write(s.IsVertex);
                byte[] bytes = Encoding.ASCII.GetBytes(code);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                writer.Write((byte)0);

                List<int> buffers = Regex.Matches(code, @"uniform\s+vec4\s+(\w+)").Where(m => m.Groups[1].Value != "posFixup").Select(m => parameters.FindIndex(p => p.Name == m.Groups[1].Value)).ToList();
                if (buffers.Contains(-1))
                    throw new InvalidDataException(path + ": shader " + s.Name + " declares a uniform vec4 that is no #parameter");
                writer.Write((byte)buffers.Count);
                foreach (int buffer in buffers)
                    writer.Write((byte)buffer);

                MatchCollection inputs = Regex.Matches(s.IsVertex ? code : string.Empty, @"\bin\s+\w+\s+([A-Z]+)(\d+)\s*;");
                writer.Write((byte)inputs.Count);
                foreach (Match input in inputs)
                {
                    writer.Write(input.Groups[1].Value + input.Groups[2].Value);
                    writer.Write((byte)Array.IndexOf(Usages, input.Groups[1].Value));
                    writer.Write(byte.Parse(input.Groups[2].Value));
                    writer.Write((short)0);
                }
            }

            writer.Write(parameters.Count);
            foreach (Parameter parameter in parameters)
            {
                if (parameter.Count == 0)
                    WriteParameter(writer, parameter, parameter.Name);
                else
                {
                    WriteParameterHead(writer, parameter, parameter.Name);
                    writer.Write(parameter.Count);
                    for (int e = 0; e < parameter.Count; e++)
                        WriteParameter(writer, parameter, string.Empty);
                    writer.Write(0);
                }
            }

            writer.Write(techniques.Count);
            foreach (string[] technique in techniques)
            {
                writer.Write(technique[1]);
                writer.Write(0);
                writer.Write(1);
                writer.Write("P0");
                writer.Write(0);
                writer.Write(shaders.FindIndex(s => s.IsVertex && s.Name == technique[2]));
                writer.Write(shaders.FindIndex(s => !s.IsVertex && s.Name == technique[3]));
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);
            }

            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            byte[] body = stream.ToArray();

            // Header: signature, version 10, profile 0 (OpenGL), and the key MonoGame caches the effect by.
            MemoryStream effect = new MemoryStream();
            BinaryWriter header = new BinaryWriter(effect);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write((byte)10);
            header.Write((byte)0);
            header.Write(body.Aggregate(17, (hash, b) => unchecked(hash * 31 + b)));
            header.Write(body);
            return effect.ToArray();
        }

        /// <summary>
        /// Class (scalar 0, vector 1, matrix 2), type Single (3), name, no semantic or annotations,
        /// then the rows and columns.
        /// </summary>
        private static void WriteParameterHead(BinaryWriter writer, Parameter parameter, string name)
        {
            writer.Write((byte)(parameter.Rows > 1 ? 2 : parameter.Columns > 1 ? 1 : 0));
            writer.Write((byte)3);
            writer.Write(name);
            writer.Write(string.Empty);
            writer.Write(0);
            writer.Write((byte)parameter.Rows);
            writer.Write((byte)parameter.Columns);
        }

        private static void WriteParameter(BinaryWriter writer, Parameter parameter, string name)
        {
            WriteParameterHead(writer, parameter, name);
            writer.Write(0);
            writer.Write(0);
            for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                writer.Write(0f);
        }

        /// <summary>
        /// An uncompressed DesktopGL XNB file of one object read by XNA's EffectReader.
        /// </summary>
        private static byte[] Xnb(byte[] effect)
        {
            MemoryStream content = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(content);
            writer.Write7BitEncodedInt(1);
            writer.Write("Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics");
            writer.Write(0);
            writer.Write7BitEncodedInt(0);
            writer.Write7BitEncodedInt(1);
            writer.Write(effect.Length);
            writer.Write(effect);

            MemoryStream file = new MemoryStream();
            BinaryWriter xnb = new BinaryWriter(file);
            xnb.Write(Encoding.ASCII.GetBytes("XNBd"));
            xnb.Write((byte)5);
            xnb.Write((byte)0);
            xnb.Write(10 + (int)content.Length);
            xnb.Write(content.ToArray());
            return file.ToArray();
        }
    }
}
