/*
 * Checks byte-level helpers: two length-prefixed lists are read back in sequence from a chosen
 * offset, and raw image bytes become a Sprite whose size comes from the image itself.
 */
using System.Collections.Generic;
using Xunit;

public class SerializeExtensionsTests
{
    [Fact]
    public void LengthPrefixedListsComeBackWholeFromTheirOffset()
    {
        var texts = new List<string> { "Т-72", "", "specs: 41 t" };
        var blobs = new List<byte[]> { new byte[] { 1, 2, 3 }, new byte[0] };
        // A leading extra byte makes the read start at offset 1 rather than 0.
        var data = new List<byte> { 0xEE };
        data.AddRange(texts.Serialize());
        data.AddRange(blobs.Serialize());

        // Each Deserialize call returns the offset just past what it read, so the second list is
        // read from where the first ended.
        int offset = data.ToArray().DeserializeToStringList(1, out List<string> textsBack);
        offset = data.ToArray().DeserializeToByteArrayList(offset, out List<byte[]> blobsBack);

        Assert.Equal(texts, textsBack);
        Assert.Equal(new byte[] { 1, 2, 3 }, blobsBack[0]);
        // An empty byte array in the list comes back as null, not as an empty array.
        Assert.Null(blobsBack[1]);
        // The final offset equals the total length, so both lists consumed exactly the bytes they
        // wrote.
        Assert.Equal(data.Count, offset);
    }

    [Fact]
    public void APhotoBecomesASpriteOfItsOwnSize()
    {
        // a PNG header of a 640x480 image, as the catalog stores a photo
        byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 2, 0x80, 0, 0, 1, 0xE0, 8, 6, 0, 0, 0 };

        var sprite = png.DeserializeToSprite();

        Assert.Equal(640f, sprite.rect.width);
        Assert.Equal(480f, sprite.rect.height);
        // Empty input yields null instead of a sprite.
        Assert.Null(new byte[0].DeserializeToSprite());
    }
}
