// Stand-in for Unity's AssetBundle. It reads the stand-in's own text format, one asset a line:
//   GameObject <name>: <Component> [material ...]; <Component> ...   (Animator takes clip:length)
//   Sprite <name>
//   Material <name>
// The file's first line must start with "# stand-in asset bundle"; anything else is not readable (null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                if (lines.Length == 0 || !lines[0].StartsWith("# stand-in asset bundle")) return null;
                var bundle = new AssetBundle { name = Path.GetFileName(path) };
                foreach (string line in lines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                    bundle.assets.Add(Read(line.Trim()));
                return bundle;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static Object Read(string line)
        {
            string[] head = line.Split(new[] { ':' }, 2);
            string[] words = head[0].Split(' ');
            switch (words[0])
            {
                case "Sprite":
                    // Every sprite gets the same blank 64 by 64 texture and rect here, whereas a
                    // sprite loaded from a Unity bundle keeps its own image and size.
                    return new Sprite { name = words[1], texture = new Texture2D(64, 64), textureRect = new Rect(0f, 0f, 64f, 64f) };
                case "Material":
                    return new Material(words[1]);
                case "GameObject":
                    var go = new GameObject(words[1], false);
                    foreach (string part in head.Length > 1 ? head[1].Split(';') : new string[0])
                    {
                        string[] args = part.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        var c = go.AddComponent(Type.GetType("UnityEngine." + args[0], true));
                        // Materials are built from names alone, without the shader and properties
                        // that a Unity bundle stores with them.
                        if (c is Renderer r) r.sharedMaterials = args.Skip(1).Select(m => new Material(m)).ToArray();
                        if (c is Animator a) a.runtimeAnimatorController.animationClips = args.Skip(1)
                            .Select(s => s.Split(':')).Select(s => new AnimationClip { name = s[0], length = float.Parse(s[1]) }).ToArray();
                    }
                    return go;
            }
            throw new IOException("unknown asset: " + line);
        }

        public T LoadAsset<T>(string assetName) where T : Object =>
            assets.OfType<T>().FirstOrDefault(a => a.name == assetName);

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }
}
