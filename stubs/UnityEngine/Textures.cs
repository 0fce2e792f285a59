// Stand-in for Unity's textures and GPU work (UnityEngine, UnityEngine.Rendering, UnityEngine.Experimental.Rendering,
// Unity.Collections): a texture is RGBA bytes in memory, row 0 at the bottom. Blits sample the nearest pixel, a
// readback answers at once, and PNG work is handed on to StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using StbImageSharp;
using StbImageWriteSharp;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        /// <summary>Null until created, and again once released.</summary>
        internal byte[]? pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal byte[] Allocate() => pixels ??= new byte[width * height * 4];
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }

        public bool Create() => Allocate() != null;
        public void Release() => pixels = null;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var texture = new RenderTexture(width, height, depthBuffer, format);
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp) => temp.Release();
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) => Allocate();
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, new Vector2(1f, 1f), Vector2.zero);

        /// <summary>Each pixel takes the nearest source pixel at its uv × scale + offset.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            var from = source.Allocate();
            var to = dest.Allocate();
            for (var y = 0; y < dest.height; y++)
            {
                var sy = Math.Clamp((int)Math.Floor(((y + 0.5f) / dest.height * scale.y + offset.y) * source.height), 0, source.height - 1);
                for (var x = 0; x < dest.width; x++)
                {
                    var sx = Math.Clamp((int)Math.Floor(((x + 0.5f) / dest.width * scale.x + offset.x) * source.width), 0, source.width - 1);
                    Buffer.BlockCopy(from, (sy * source.width + sx) * 4, to, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }

    public static class ScreenCapture
    {
        /// <summary>The screen's picture, upside-down where graphicsUVStartsAtTop, as the GPU hands it over.</summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
            var flip = SystemInfo.graphicsUVStartsAtTop;
            if (Screen.picture is { } shown) Graphics.Blit(shown, renderTexture, new Vector2(1f, flip ? -1f : 1f), new Vector2(0f, flip ? 1f : 0f));
            else
            {
                // Opaque black.
                var pixels = renderTexture.Allocate();
                Array.Clear(pixels);
                for (var i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
            }
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPG into the texture, which takes the image's size; false on bad data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.width = image.Width;
            tex.height = image.Height;
            tex.pixels = Flip(image.Data, image.Width, image.Height);
            return true;
        }

        /// <summary>RGBA rows, bottom first, into a PNG, top row first.</summary>
        public static NativeArray<byte> EncodeNativeArrayToPNG<T>(NativeArray<T> input, GraphicsFormat format, uint width, uint height) where T : struct
        {
            var rows = Flip(MemoryMarshal.AsBytes(input.ToArray().AsSpan()).ToArray(), (int)width, (int)height);
            using var png = new MemoryStream();
            new ImageWriter().WritePng(rows, (int)width, (int)height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return new NativeArray<byte>(png.ToArray());
        }

        private static byte[] Flip(byte[] rows, int width, int height)
        {
            var flipped = new byte[rows.Length];
            for (var y = 0; y < height; y++) Buffer.BlockCopy(rows, y * width * 4, flipped, (height - 1 - y) * width * 4, width * 4);
            return flipped;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_SRGB = 5 }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal byte[]? data;
        public bool hasError => data == null;
        public NativeArray<T> GetData<T>() where T : struct => new(MemoryMarshal.Cast<byte, T>(data).ToArray());
    }

    public static class AsyncGPUReadback
    {
        /// <summary>Answers at once with a copy of the texture's bytes; a released texture has none, which is an error.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { data = (byte[]?)src.pixels?.Clone() };
            callback(request);
            return request;
        }
    }
}

namespace Unity.Collections
{
    public readonly struct NativeArray<T>(T[] items) : IDisposable where T : struct
    {
        public T[] ToArray() => (T[])items.Clone();
        // The stand-in's array is managed memory, so there is nothing to free.
        public void Dispose() { }
    }
}
