/*
 * Base for scene tests. The constructor redirects Console.Out into a buffer and then starts the
 * player, so every callback the player writes lands in that buffer. Play feeds host lines in order
 * and returns only the text those lines added. The helpers write fixture files into a fresh temp
 * folder made for each test instance and return their full paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the player anew and plays the host through it; the callbacks are collected.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// Kept so Dispose can restore the real console. Console.Out is process-wide, which is why the
    /// assembly runs its tests one at a time.
    /// </summary>
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter callbacks = new StringWriter();
    protected readonly string dir = Directory.CreateTempSubdirectory("ar-viewer-test").FullName;

    protected SceneTest()
    {
        // Redirected before Player.Start so that output written during startup is captured too.
        Console.SetOut(callbacks);
        Player.Start();
    }

    public void Dispose() => Console.SetOut(console);

    // Plays the lines and returns the callbacks that they gave.
    protected string Play(params string[] lines)
    {
        // This is the buffer length before this call. If 40 characters were already written,
        // Substring(40) returns only the callbacks from these lines.
        int from = callbacks.GetStringBuilder().Length;
        foreach (string line in lines) Player.Step(line);
        return callbacks.ToString().Substring(from);
    }

    protected static void Frames(int count)
    {
        // A count of zero or less runs no frames.
        for (int i = 0; i < count; i++) World.Frame();
    }

    /// <summary>
    /// GameObject.Find returns null when no active object has that name, so a missing object fails
    /// the test here with a NullReferenceException.
    /// </summary>
    protected static Transform Find(string name) => GameObject.Find(name).transform;

    protected string Write(string name, string text)
    {
        // Any file of the same name in this test's folder is overwritten.
        File.WriteAllText(Path.Combine(dir, name), text);
        return Path.Combine(dir, name);
    }

    protected string Png(string name, int width, int height)
    {
        using (FileStream file = File.Create(Path.Combine(dir, name)))
        {
            // Each pixel is one grey byte, all zero, so the image is black; 800 x 600 gives 480000
            // bytes.
            new StbImageWriteSharp.ImageWriter().WritePng(new byte[width * height], width, height, StbImageWriteSharp.ColorComponents.Grey, file);
        }
        return Path.Combine(dir, name);
    }

    // Mono 8-bit at 100 bytes a second.
    protected string Wav(string name, float seconds)
    {
        // The cast truncates, so 0.255 s gives 25 data bytes.
        int size = (int)(seconds * 100);
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav, Encoding.ASCII);
        // The RIFF size counts everything after its own field: 36 header bytes plus the data.
        w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVEfmt ".ToCharArray());
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(100); w.Write(100); w.Write((short)1); w.Write((short)8);
        // Every data byte is zero.
        w.Write("data".ToCharArray()); w.Write(size); w.Write(new byte[size]);
        File.WriteAllBytes(Path.Combine(dir, name), wav.ToArray());
        return Path.Combine(dir, name);
    }

    // One pixel, two frames shown for 0.1 s and 0.3 s.
    protected string Gif()
    {
        byte[] frame(byte delay) => new byte[] { 0x21, 0xF9, 4, 0, delay, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0 };
        byte[] head = Encoding.ASCII.GetBytes("GIF89a").Concat(new byte[] { 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 }).ToArray();
        // The file name is always the same, so a second call in one test overwrites the first.
        File.WriteAllBytes(Path.Combine(dir, "a.gif"), head.Concat(frame(10)).Concat(frame(30)).Append((byte)0x3B).ToArray());
        return Path.Combine(dir, "a.gif");
    }

    // An OBJ 2 long, in a folder with its MTL and a 64 x 32 texture.
    protected string Obj()
    {
        Png("car.png", 64, 32);
        Write("car.mtl", "newmtl paint\nmap_Kd car.png\n");
        // The vertices span 0 to 2 on x, 0 to 1 on y and 0 to 0.5 on z.
        return Write("car.obj", "mtllib tex/car.mtl\nusemtl paint\nv 0 0 0\nv 2 1 0.5\nv 1 0 0\nf 1 2 3\n");
    }
}
