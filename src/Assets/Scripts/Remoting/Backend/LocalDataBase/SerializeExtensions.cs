/*
 * Packs strings, byte arrays and lists of them into a length-prefixed binary form and reads them
 * back in the same order. Each Serialize writes a 4-byte count from BitConverter and then the
 * payload. Each Deserialize reads at a given offset and returns the offset just past what it
 * consumed, so calls chain across one buffer. DeserializeToSprite turns encoded image bytes into a
 * Unity sprite.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class SerializeExtensions
{
    public static byte[] Serialize(this string value)
    {
        List<byte> result = new List<byte>();

        if (string.IsNullOrEmpty(value) == false)
        {
            // The prefix counts UTF-8 bytes, not characters: "é" is written as prefix 2 followed
            // by two bytes.
            byte[] sourceString = Encoding.UTF8.GetBytes(value);
            var sourceSize = BitConverter.GetBytes(sourceString.Length);
            result.AddRange(sourceSize);
            result.AddRange(sourceString);
        }
        else
        {
            // Null and empty both become a bare zero prefix, so both read back as string.Empty.
            result.AddRange(BitConverter.GetBytes(0));
        }

        return result.ToArray();
    }

    public static int DeserializeToString(this byte[] data, int offset, out string result)
    {
        int sourceSize = BitConverter.ToInt32(data, offset);
        // Skips the 4-byte prefix; a zero length consumes nothing more.
        offset += 4;

        if (sourceSize == 0)
        {
            result = string.Empty;
        }
        else
        {
            result = Encoding.UTF8.GetString(data, offset, sourceSize);
            offset += sourceSize;
        }

        return offset;
    }

    public static byte[] Serialize(this List<string> valuesList)
    {
        List<byte> result = new List<byte>();
        result.AddRange(BitConverter.GetBytes(valuesList.Count));

        foreach (var value in valuesList)
        {
            // Each element carries its own prefix: ["ab", ""] becomes count 2, then 2,'a','b',
            // then 0, for 4 + 6 + 4 = 14 bytes.
            result.AddRange(value.Serialize());
        }

        return result.ToArray();
    }

    public static int DeserializeToStringList(this byte[] data, int offset, out List<string> result)
    {
        int listSize = BitConverter.ToInt32(data, offset);
        offset += 4;

        result = new List<string>(listSize);

        for (int i = 0; i < listSize; i++)
        {
            string resultString;
            // The returned offset feeds the next read, so elements must be read in the order they
            // were written.
            offset = data.DeserializeToString(offset, out resultString);

            result.Add(resultString);
        }

        return offset;
    }

    public static byte[] Serialize(this byte[] value)
    {
        List<byte> result = new List<byte>();

        // An empty array is written exactly like a null one.
        if (value == null || value.Length == 0)
        {
            result.AddRange(BitConverter.GetBytes(0));
        }
        else
        {
            result.AddRange(BitConverter.GetBytes(value.Length));
            result.AddRange(value);
        }

        return result.ToArray();
    }

    public static int DeserializeToByteArray(this byte[] data, int offset, out byte[] result)
    {
        int dataSize = BitConverter.ToInt32(data, offset);
        offset += 4;

        // Unlike strings, a zero length reads back as null, so an empty array comes back as null.
        result = null;

        if (dataSize != 0)
        {
            result = new byte[dataSize];
            System.Buffer.BlockCopy(data, offset, result, 0, dataSize);
            offset += dataSize;
        }

        return offset;
    }

    public static byte[] Serialize(this List<byte[]> valuesList)
    {
        List<byte> result = new List<byte>();
        result.AddRange(BitConverter.GetBytes(valuesList.Count));

        foreach (var value in valuesList)
        {
            result.AddRange(value.Serialize());
        }

        return result.ToArray();
    }

    public static int DeserializeToByteArrayList(this byte[] data, int offset, out List<byte[]> result)
    {
        int listSize = BitConverter.ToInt32(data, offset);
        offset += 4;

        result = new List<byte[]>(listSize);

        if (listSize > 0)
        {
            for (int i = 0; i < listSize; i++)
            {
                byte[] resultArray;
                offset = data.DeserializeToByteArray(offset, out resultArray);

                result.Add(resultArray);
            }
        }

        return offset;
    }

    public static Sprite DeserializeToSprite(this byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return null;
        }

        // LoadImage resizes the initial 1x1 texture to the decoded image's size, which the sprite
        // rectangle then covers in full, with a centre pivot and 100 pixels per unit. The caller
        // owns the new texture and sprite and must destroy them, as CatalogRow.DestroyImage does.
        Texture2D texture = new Texture2D(1, 1);
        texture.LoadImage(data);

        texture.Apply();

        Sprite resultSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f), 100f);

        return resultSprite;
    }
}
