/*
 * Writes a short layout report for one PPF file: the header fields, one tag line per metadata
 * block, the byte size of each sample block, and whether the trailer is present. Read makes a
 * single forward pass. The header sets how many metadata blocks follow. The metadata pass reads
 * values only for the four dimension tags and steps over the values of the other known types. The
 * two data steps then skip channels × points × 4 bytes each, and the trailer is checked wherever
 * the stream then stands. Call order matters because each step starts where the previous one
 * stopped.
 */
namespace PpfParser;

public sealed class LayoutParser
{
    private readonly string _inputFile;
    private readonly string _outputFile;
    /// <summary>
    /// Block count taken from the header; the metadata loop in Read runs this many times.
    /// </summary>
    private int _metadataCount;
    /// <summary>
    /// These four counts are set only by Int32 blocks carrying the dimension tag ids. If a tag is
    /// absent its count stays 0, so the matching data block reports zero bytes.
    /// </summary>
    private int _numLongChannels;
    private int _numLongPoints;
    private int _numTransverseChannels;
    private int _numTransversePoints;

    public LayoutParser(string inputFile, string outputFile)
    {
        _inputFile = inputFile;
        _outputFile = outputFile;
    }

    /// <summary>
    /// Errors never escape: any exception is written into the report, which is then closed, and to
    /// the error output with exit code 1, so a batch carries on with the next file.
    /// </summary>
    internal void Read()
    {
        StreamWriter? writer = null;
        try
        {
            writer = new StreamWriter(_outputFile, false, System.Text.Encoding.UTF8);

            using (var fs = File.Open(_inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new BinaryReader(fs))
                {
                    // The header must be read first: it sets _metadataCount, which bounds the loop
                    // below, and it leaves the stream at the first metadata block.
                    ReadFileHeader(reader, writer);
                    writer.WriteLine();

                    for (int i = 0; i < _metadataCount; i++)
                    {
                        ReadMetadata(reader, writer);
                    }

                    // These steps take the FileStream because they only move Position. They must
                    // run after the metadata loop, since their sizes come from the dimension tags
                    // read there.
                    ReadLongitudinalData(fs, writer);
                    ReadTransverseData(fs, writer);
                    ReadTrailer(fs, writer);
                }
            }
        }
        catch (Exception ex)
        {
            if (writer is not null)
            {
                writer.WriteLine(ex.ToString());
            }

            Console.Error.WriteLine($"{_inputFile}: {ex.Message}");
            Environment.ExitCode = 1;
        }
        finally
        {
            writer?.Dispose();
        }
    }

    /// <summary>
    /// Reads the fixed 32-byte header in order: three ASCII fields of 4, 4 and 8 bytes, then four
    /// little-endian Int32 values. The three offsets are only printed and nothing seeks to them, so
    /// parsing relies on the blocks following each other directly.
    /// </summary>
    private void ReadFileHeader(BinaryReader reader, StreamWriter writer)
    {
        // Read the first 4 bytes (ASCII: ENTR)
        byte[] bytes = reader.ReadBytes(4);
        writer.WriteLine($"{"Signature:",-21}{System.Text.Encoding.ASCII.GetString(bytes)}");

        // Read the next 4 bytes (ASCII: 2.0)
        bytes = reader.ReadBytes(4);
        writer.WriteLine($"{"Version:",-21}{System.Text.Encoding.ASCII.GetString(bytes)}");

        // Read the next 8 bytes (ASCII: release3)
        bytes = reader.ReadBytes(8);
        writer.WriteLine($"{"Software Version:",-21}{System.Text.Encoding.ASCII.GetString(bytes)}");

        // Read the next 4 bytes (int32: 0x20)
        int metaOffset = reader.ReadInt32();
        writer.WriteLine($"{"Metadata Offset:",-21}{metaOffset}");

        // Read the next 4 bytes (int32: 0x84)
        int offsetData = reader.ReadInt32();
        writer.WriteLine($"{"Longitudinal Offset:",-21}{offsetData}");

        // Read the next 4 bytes (int32: 0x3866C)
        int transOffset = reader.ReadInt32();
        writer.WriteLine($"{"Transverse Offset:",-21}{transOffset}");

        // Read the next 4 bytes (int32: 13)
        _metadataCount = reader.ReadInt32();
        writer.WriteLine($"{"Metadata Count:",-21}{_metadataCount}");
    }

    private void ReadLongitudinalData(Stream stream, StreamWriter writer)
    {
        // Example: 2 channels of 1000 points give 2 × 1000 × 4 = 8000 bytes, and Position moves
        // forward by 8000.
        int dataSize = _numLongChannels * _numLongPoints * 4;

        // Just skip the data since we're counting on skipping far ahead.
        stream.Position += dataSize;

        writer.WriteLine();
        // Zero is tested first, so a file without dimension tags reports "none specified" rather
        // than "complete".
        if (dataSize == 0)
        {
            writer.WriteLine($"Longitudinal data: {dataSize} bytes (none specified)");
        }
        else if (stream.Position > stream.Length)
        {
            writer.WriteLine($"Longitudinal data: {dataSize} bytes (incomplete)");
        }
        else
        {
            writer.WriteLine($"Longitudinal data: {dataSize} bytes (complete)");
        }
    }

    /// <summary>
    /// Same scheme as ReadLongitudinalData, using the transverse counts. It starts where that skip
    /// ended, even when that position is already past the end.
    /// </summary>
    private void ReadTransverseData(Stream stream, StreamWriter writer)
    {
        int dataSize = _numTransverseChannels * _numTransversePoints * 4;

        // Just skip the data since we're counting on skipping far ahead.
        stream.Position += dataSize;

        writer.WriteLine();
        if (dataSize == 0)
        {
            writer.WriteLine($"Transverse Data: {dataSize} bytes (none specified)");
        }
        else if (stream.Position > stream.Length)
        {
            writer.WriteLine($"Transverse Data: {dataSize} bytes (incomplete)");
        }
        else
        {
            writer.WriteLine($"Transverse Data: {dataSize} bytes (complete)");
        }
    }

    /// <summary>
    /// Reads up to three bytes at the current position; only an exact "@@@" counts as complete.
    /// After an overrun, Read returns 0, so the line shows 0 bytes.
    /// </summary>
    private static void ReadTrailer(Stream stream, StreamWriter writer)
    {
        byte[] bytes = new byte[3];
        int readSize = stream.Read(bytes, 0, 3);
        writer.WriteLine();
        if (System.Text.Encoding.ASCII.GetString(bytes, 0, readSize) == "@@@")
        {
            writer.WriteLine("Trailer: @@@ (complete)");
        }
        else
        {
            writer.WriteLine($"Trailer: {readSize} bytes (incorrect length)");
        }
    }

    /// <summary>
    /// Each block starts with five Int32 fields in this order: tag id, data type, element count,
    /// byte size and name length. The name follows, then the value.
    /// </summary>
    private void ReadMetadata(BinaryReader reader, StreamWriter writer)
    {
        int blockId = reader.ReadInt32();
        var dataType = (PpfDataType)reader.ReadInt32();

        int dataCount = reader.ReadInt32();
        int blockSize = reader.ReadInt32();
        string strName = "";
        int nameLength = reader.ReadInt32();
        if (nameLength > 0)
        {
            byte[] bytes = reader.ReadBytes(nameLength);
            strName = System.Text.Encoding.ASCII.GetString(bytes, 0, nameLength);
        }

        // Known ids print their enum member name; any other id falls back to the name stored in
        // the block.
        if (Enum.IsDefined(typeof(MetadataID), blockId))
        {
            var id = (MetadataID)blockId;
            writer.WriteLine($"Tag: {blockId,4} - {id}");
        }
        else
        {
            writer.WriteLine($"Tag: {blockId,4} - {strName}");
        }

        switch (dataType)
        {
            case PpfDataType.Int8:
                // Example: a count of 6 skips 6 bytes; a count of 0 or -1 still skips 1 byte.
                blockSize = dataCount > 0 ? dataCount : 1;
                reader.BaseStream.Position += blockSize;
                break;

            case PpfDataType.Int32:
                blockSize = dataCount > 0 ? dataCount * 4 : 4;
                // The four dimension tags read exactly one Int32, whatever the count, and store it
                // for the data skips. Other Int32 tags are skipped as count × 4 bytes, for example
                // 3 elements skip 12 bytes.
                switch (blockId)
                {
                    case (int)MetadataID.NumLongChannels:
                        _numLongChannels = reader.ReadInt32();
                        break;
                    case (int)MetadataID.NumTransverseChannels:
                        _numTransverseChannels = reader.ReadInt32();
                        break;
                    case (int)MetadataID.NumLongPoints:
                        _numLongPoints = reader.ReadInt32();
                        break;
                    case (int)MetadataID.NumTransversePoints:
                        _numTransversePoints = reader.ReadInt32();
                        break;
                    default:
                        reader.BaseStream.Position += blockSize;
                        break;
                }
                break;

            case PpfDataType.Single:
                blockSize = dataCount > 0 ? dataCount * 4 : 4;
                reader.BaseStream.Position += blockSize;
                break;

            case PpfDataType.Double:
                // Example: a count of 5 skips 40 bytes; a count of 0 or -1 skips 8 bytes.
                blockSize = dataCount > 0 ? dataCount * 8 : 8;
                reader.BaseStream.Position += blockSize;
                break;

            case PpfDataType.String:
                // Strings are skipped by the stored byte size, not by the element count.
                reader.BaseStream.Position += blockSize;
                break;
        }
    }
}
