/*
 * Builds PPF bytes in memory for tests: Block and Int append counted metadata blocks to a shared
 * buffer, and Build wraps them with the header, samples and trailer.
 */
using System.Text;

namespace PpfParser.Tests;

/// <summary>
/// Writes a small PPF file in the layout the readers take: the 32-byte header, the metadata blocks,
/// the sample floats (longitudinal, then transverse) and the "@@@" trailer.
/// </summary>
internal sealed class PpfWriter
{
    public const int Int32 = 0x03, Single = 0x04, Double = 0x05, String = 0x08, Int8 = 0x11;

    private readonly MemoryStream _blocks = new();
    private int _count;

    public PpfWriter Block(int tag, int dataType, int arraySize, string name, byte[] value)
    {
        // Each block is five little-endian int32 fields followed by the ASCII name and the raw
        // value; the name length is counted in chars, which equals bytes only for ASCII.
        var writer = new BinaryWriter(_blocks);
        writer.Write(tag);
        writer.Write(dataType);
        writer.Write(arraySize);
        writer.Write(value.Length);
        writer.Write(name.Length);
        writer.Write(Encoding.ASCII.GetBytes(name));
        writer.Write(value);
        _count++;
        return this;
    }

    public PpfWriter Int(int tag, int value) => Block(tag, Int32, -1, "", BitConverter.GetBytes(value));

    public byte[] Build(params float[] samples)
    {
        var file = new MemoryStream();
        var writer = new BinaryWriter(file);
        writer.Write(Encoding.ASCII.GetBytes("ENTR2.0\0release3"));
        // The 16-byte signature and four int32s make 32 header bytes, so samples start after the
        // blocks: one Int block with an empty name gives 32 + 24 = 56.
        writer.Write(32);
        writer.Write(32 + (int)_blocks.Length);
        writer.Write(0);
        writer.Write(_count);
        writer.Write(_blocks.ToArray());
        foreach (float sample in samples)
        {
            // Four bytes per float, in the order passed.
            writer.Write(sample);
        }
        writer.Write(Encoding.ASCII.GetBytes("@@@"));
        return file.ToArray();
    }
}
