/*
 * Hashes strings to lowercase MD5 hex, packs strings into GZip-compressed Base64 and back, and
 * adds to GameObject a layer setter that walks the whole child hierarchy.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

public static class StringCompressor
{
    /// <summary>The MD5 of the text as lowercase hex.</summary>
    public static string CompressMD5(string text)
    {
        using var md5 = MD5.Create();
        // Null text is hashed as the empty string, so null and "" give the same digest.
        var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
        return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
    }

    /// <summary>GZip of the UTF-8 text, as Base64.</summary>
    public static string CompressString(string text)
    {
        var buffer = Encoding.UTF8.GetBytes(text);
        using var output = new MemoryStream();
        // The GZip stream is disposed before ToArray because it writes its last block and footer
        // on dispose; reading the buffer inside the block would give a truncated stream.
        using (var gzip = new GZipStream(output, CompressionMode.Compress))
        {
            gzip.Write(buffer, 0, buffer.Length);
        }
        return Convert.ToBase64String(output.ToArray());
    }

    public static string DecompressString(string compressedText)
    {
        // Expects exactly what CompressString makes: Base64 of GZip of UTF-8 text.
        using var input = new MemoryStream(Convert.FromBase64String(compressedText));
        using var gzip = new GZipStream(input, CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}

public static class LanrolinHelpExstensions
{
    public static void SetLayerRecursively(this UnityEngine.GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        // Enumerating a Transform yields only its direct children, so the recursive call is what
        // reaches deeper levels.
        foreach (UnityEngine.Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }
}
