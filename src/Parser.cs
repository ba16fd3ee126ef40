/*
 * Writes a full text dump of one PPF file: header fields, each metadata block with its fields and
 * values, the longitudinal and transverse samples, and the raw trailer bytes. Read calls the steps
 * in file order on one BinaryReader, and the value helpers advance the stream past what they
 * handle, so the next step starts in place. The metadata pass stores the four dimension tags in
 * fields that later size the two sample blocks. With truncation on, arrays print only their first
 * ten values and Position jumps over the rest.
 */
namespace PpfParser;

public sealed class Parser
{
    private readonly bool _truncateArrays;
    /// <summary>
    /// Set to 10 when truncating. Otherwise it is int.MaxValue, so the limit checks in the loops
    /// never fire for any count an int can hold.
    /// </summary>
    private readonly int _arrayLimit;
    private readonly string _inputFile;
    /// <summary>
    /// Heading printed before each array. With truncation it reads "Values:" padded to 13
    /// characters, followed by "(limit 10)".
    /// </summary>
    private readonly string _metadataValuesDescription;
    private readonly string _outputFile;

    /// <summary>
    /// Block count from the header; it bounds the metadata loop in Read.
    /// </summary>
    private int _metadataCount;
    /// <summary>
    /// These four are set only by single-value Int32 blocks with the dimension tag ids. A missing
    /// tag leaves 0, so the matching sample block is not printed at all.
    /// </summary>
    private int _numLongChannels;
    private int _numLongPoints;
    private int _numTransverseChannels;
    private int _numTransversePoints;

    // Some metadata names seem longer than the alignment so the alignment shouldn't apply to the values.
    private const int MetadataAlignment = -13;

    public Parser(string inputFile, string outputFile, bool truncateArrays)
    {
        _inputFile = inputFile;
        _outputFile = outputFile;

        _truncateArrays = truncateArrays;
        if (_truncateArrays)
        {
            _arrayLimit = 10;
            _metadataValuesDescription = $"{"Values:",MetadataAlignment}(limit {_arrayLimit})";
        }
        else
        {
            _arrayLimit = int.MaxValue;
            _metadataValuesDescription = "Values:";
        }
    }

    // The method to read the main body of files!
    internal void Read()
    {
        // Any step's exception is caught below. Its full text goes into the partly written report,
        // its message goes to the error stream, and the exit code becomes 1. The finally block
        // closes the report either way.
        StreamWriter? writer = null;
        try
        {
            writer = new StreamWriter(_outputFile, false, System.Text.Encoding.UTF8);

            using (var fileStream = File.Open(_inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    // Must run first: it sets _metadataCount and leaves the reader at the first
                    // metadata block.
                    ReadFileHeader(reader, writer);

                    // Read the metadata.
                    for (int i = 0; i < _metadataCount; i++)
                    {
                        writer.WriteLine();
                        ReadMetadata(reader, writer);
                    }

                    // The sample blocks follow the metadata directly. They run after the loop
                    // because their sizes come from the dimension tags read there.
                    ReadLongitudinalData(reader, writer);
                    ReadTransverseData(reader, writer);
                    writer.WriteLine();
                    ReadTrailer(fileStream, writer);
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
    /// Collects the 32 header bytes into one array, then slices it. Bytes 0–3, 4–7 and 8–15 are
    /// ASCII text, and the Int32 values sit at offsets 16, 20, 24 and 28. A file shorter than 32
    /// bytes fails in ReadInt32 with EndOfStreamException, which Read reports.
    /// </summary>
    private void ReadFileHeader(BinaryReader reader, StreamWriter writer)
    {
        byte[] bytes =
        [
            // Read the first 4 bytes (ASCII: ENTR)
            .. reader.ReadBytes(4),

            // Read the next 4 bytes (ASCII: 2.0)
            .. reader.ReadBytes(4),

            // Read the next 8 bytes (ASCII: release3)
            .. reader.ReadBytes(8),

            // Read the next 4 bytes (int32: 0x20)            
            .. BitConverter.GetBytes(reader.ReadInt32()),

            // Read the next 4 bytes (int32: 0x84)            
            .. BitConverter.GetBytes(reader.ReadInt32()),

            // Read the next 4 bytes (int32: 0x3866C)            
            .. BitConverter.GetBytes(reader.ReadInt32()),

            // Read the next 4 bytes (int32: 13)            
            .. BitConverter.GetBytes(reader.ReadInt32())
        ];

        ReadOnlySpan<byte> bytesSpan = bytes;

        writer.WriteLine($"{"Signature:",-21}{System.Text.Encoding.ASCII.GetString(bytesSpan.Slice(0, 4))}");

        writer.WriteLine($"{"Version:",-21}{System.Text.Encoding.ASCII.GetString(bytesSpan.Slice(4, 4))}");

        writer.WriteLine($"{"Software Version:",-21}{System.Text.Encoding.ASCII.GetString(bytesSpan.Slice(8, 8))}");

        // BitConverter.GetBytes above and ToInt32 here use the same byte order, so each value
        // comes back exactly as ReadInt32 produced it.
        int metaOffset = BitConverter.ToInt32(bytesSpan.Slice(16, 4));
        writer.WriteLine($"{"Metadata Offset:",-21}{metaOffset}");

        int offsetData = BitConverter.ToInt32(bytesSpan.Slice(20, 4));
        writer.WriteLine($"{"Longitudinal Offset:",-21}{offsetData}");

        int transOffset = BitConverter.ToInt32(bytesSpan.Slice(24, 4));
        writer.WriteLine($"{"Transverse Offset:",-21}{transOffset}");

        _metadataCount = BitConverter.ToInt32(bytesSpan.Slice(28, 4));
        writer.WriteLine($"{"Metadata Count:",-21}{_metadataCount}");
    }

    /// <summary>
    /// The header fields are tag id, data type, array size, count (the byte length of string
    /// values) and name length; the optional name and then the value follow. An array size of -1
    /// means one value. A size of 0 prints no value but still skips one element's width. A positive
    /// size is the element count.
    /// </summary>
    private void ReadMetadata(BinaryReader reader, StreamWriter writer)
    {
        int blockId = reader.ReadInt32();
        if (Enum.IsDefined(typeof(MetadataID), blockId))
        {
            var id = (MetadataID)blockId;
            // Example: id 258 prints "Tag:" padded to 13 characters, then "258 - SectionTitle".
            writer.WriteLine($"{"Tag:",MetadataAlignment}{blockId} - {id}");
        }
        else
        {
            writer.WriteLine($"{"Tag:",MetadataAlignment}{blockId}");
        }

        var dataType = (PpfDataType)reader.ReadInt32();
        writer.WriteLine($"{"Data type:",MetadataAlignment}{dataType}");

        int arraySize = reader.ReadInt32();
        writer.WriteLine($"{"Array size:",MetadataAlignment}{arraySize}");

        int dataCount = reader.ReadInt32();
        writer.WriteLine($"{"Count:",MetadataAlignment}{dataCount}");

        int nameLength = reader.ReadInt32();
        writer.WriteLine($"{"Name length:",MetadataAlignment}{nameLength}");
        
        // A negative length makes ReadBytes throw ArgumentOutOfRangeException, which ends this
        // file through Read's handler.
        if (nameLength != 0)
        {
            byte[] bytes = reader.ReadBytes(nameLength);
            string strName = System.Text.Encoding.ASCII.GetString(bytes, 0, nameLength);
            writer.WriteLine($"{"Name:",MetadataAlignment}{strName}");
        }

        // Only the five PpfDataType codes have value readers. The string reader also takes the
        // count, because its length is measured in bytes rather than elements.
        switch (dataType)
        {
            case PpfDataType.Int8:
                ReadMetadataInt8(reader, writer, arraySize);
                break;

            case PpfDataType.Int32:
                ReadMetadataInt32(reader, writer, blockId, arraySize);
                break;

            case PpfDataType.Single:
                ReadMetadataSingle(reader, writer, arraySize);
                break;

            case PpfDataType.Double:
                ReadMetadataDouble(reader, writer, arraySize);
                break;

            case PpfDataType.String:
                ReadMetadataString(reader, writer, arraySize, dataCount);
                break;
        }
    }

    private void ReadLongitudinalData(BinaryReader reader, StreamWriter writer)
    {
        // Values are 4-byte floats, channels × points of them, printed one per line. Example with
        // truncation: 2 × 1000 = 2000 values print 10, then skip (2000 − 10) × 4 = 7960 bytes.
        // Without truncation, ReadSingle throws EndOfStreamException if the file ends early.
        int size = _numLongChannels * _numLongPoints;

        // A zero or negative product prints nothing and consumes nothing.
        if (size > 0)
        {
            writer.WriteLine();
            writer.WriteLine("Longitudinal data");
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < size; i++)
            {
                if (i < _arrayLimit)
                {
                    float value = reader.ReadSingle();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    // "Unused" metadata might not be present so we can't count on the
                    // size to fill all data.
                    reader.BaseStream.Position += (size - _arrayLimit) * 4; // Float
                    break;
                }
            }
        }
    }
   
    /// <summary>
    /// Same scheme as ReadLongitudinalData, using the transverse counts and starting where the
    /// longitudinal block ended.
    /// </summary>
    private void ReadTransverseData(BinaryReader reader, StreamWriter writer)
    {
        int size = _numTransverseChannels * _numTransversePoints;

        if (size > 0)
        {
            writer.WriteLine();
            writer.WriteLine("Transverse data");
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < size; i++)
            {
                if (i < _arrayLimit)
                {
                    float value = reader.ReadSingle();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    // "Unused" metadata might not be present so we can't count on the
                    // size to fill all data.
                    reader.BaseStream.Position += (size - _arrayLimit) * 4; // Float
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Prints up to three bytes from the current position as ASCII, without checking them. When the
    /// stream is already at or past its end, an empty line follows "Trailer:".
    /// </summary>
    private static void ReadTrailer(Stream stream, StreamWriter writer)
    {
        byte[] bytes = new byte[3];
        int readSize = stream.Read(bytes, 0, 3);

        writer.WriteLine("Trailer:");

        string value = System.Text.Encoding.ASCII.GetString(bytes, 0, readSize);

        writer.WriteLine(value);
    }

    #region Metadata value helpers
    /// <summary>
    /// Example: an arraySize of 25 with truncation reads 10 doubles and skips 15 × 8 = 120 bytes;
    /// an arraySize of 0 skips one 8-byte slot.
    /// </summary>
    private void ReadMetadataDouble(BinaryReader reader, StreamWriter writer, int arraySize)
    {
        if (arraySize == -1)
        {
            // Just one value present
            double value = reader.ReadDouble();
            writer.WriteLine($"{"Value:",MetadataAlignment}{value}");
        }
        else if (arraySize == 0)
        {
            reader.BaseStream.Position += 8; // Double
        }
        else
        {
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < arraySize; i++)
            {
                if (i < _arrayLimit)
                {
                    double value = reader.ReadDouble();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    reader.BaseStream.Position += (arraySize - _arrayLimit) * 8; // Double
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same three cases with 1-byte values; after truncation the skip is arraySize − 10 bytes.
    /// </summary>
    private void ReadMetadataInt8(BinaryReader reader, StreamWriter writer, int arraySize)
    {
        if (arraySize == -1)
        {
            // Just one value present
            byte value = reader.ReadByte();
            writer.WriteLine($"{"Value:",MetadataAlignment}{value}");
        }
        else if (arraySize == 0)
        {
            reader.BaseStream.Position += 1; // Byte
        }
        else
        {
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < arraySize; i++)
            {
                if (i < _arrayLimit)
                {
                    byte value = reader.ReadByte();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    reader.BaseStream.Position += arraySize - _arrayLimit; // Byte
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only the single-value form (-1) stores the dimension tags. A dimension tag written as an
    /// array is printed but leaves its field unchanged.
    /// </summary>
    private void ReadMetadataInt32(BinaryReader reader, StreamWriter writer, int blockId, int arraySize)
    {
        if (arraySize == -1)
        {
            // Just one value present
            int value = reader.ReadInt32();
            writer.WriteLine($"{"Value:",MetadataAlignment}{value}");
            switch (blockId)
            {
                case (int)MetadataID.NumLongChannels:
                    _numLongChannels = value;
                    break;
                case (int)MetadataID.NumTransverseChannels:
                    _numTransverseChannels = value;
                    break;
                case (int)MetadataID.NumLongPoints:
                    _numLongPoints = value;
                    break;
                case (int)MetadataID.NumTransversePoints:
                    _numTransversePoints = value;
                    break;
            }
        }
        else if (arraySize == 0)
        {
            reader.BaseStream.Position += 4; // Int32
        }
        else
        {
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < arraySize; i++)
            {
                if (i < _arrayLimit)
                {
                    int value = reader.ReadInt32();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    reader.BaseStream.Position += (arraySize - _arrayLimit) * 4; // Int32
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same three cases as the double reader, with 4-byte floats.
    /// </summary>
    private void ReadMetadataSingle(BinaryReader reader, StreamWriter writer, int arraySize)
    {
        if (arraySize == -1)
        {
            // Just one value present
            float value = reader.ReadSingle();
            writer.WriteLine($"{"Value:",MetadataAlignment}{value}");
        }
        else if (arraySize == 0)
        {
            reader.BaseStream.Position += 4; // Single
        }
        else
        {
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < arraySize; i++)
            {
                if (i < _arrayLimit)
                {
                    float value = reader.ReadSingle();
                    writer.WriteLine($"{value}");
                }
                else
                {
                    reader.BaseStream.Position += (arraySize - _arrayLimit) * 4; // Single
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Here dataCount is the byte length of the text. A single value drops trailing NUL padding.
    /// The array form splits on tabs, so "a\tb\tc" prints three lines; the number of lines comes
    /// from the tabs, not from arraySize.
    /// </summary>
    private void ReadMetadataString(BinaryReader reader, StreamWriter writer, int arraySize, int dataCount)
    {
        if (arraySize == -1)
        {
            // Just one value present
            byte[] bytes = reader.ReadBytes(dataCount);
            string value = System.Text.Encoding.ASCII.GetString(bytes, 0, dataCount).TrimEnd('\0');
            writer.WriteLine($"{"Value:",MetadataAlignment}{value}");
        }
        else if (arraySize == 0)
        {
            // Skips all the text bytes, not one element width as the other readers do.
            reader.BaseStream.Position += dataCount; // Char:
        }
        else
        {
            byte[] bytes = reader.ReadBytes(dataCount);
            // Unlike the single-value branch, NUL bytes are not trimmed here, so they stay in the
            // last token.
            string value = System.Text.Encoding.ASCII.GetString(bytes);
            string[] tokens = value.Split('\t');
            writer.WriteLine(_metadataValuesDescription);
            for (int i = 0; i < tokens.Length; i++)
            {
                // The default max int isn't really helpful here but it's
                // used as the condition for whether tokens are written
                // to the output all the same.
                if (i < _arrayLimit)
                {
                    writer.WriteLine(tokens[i]);
                }
            }
        }
    }
    #endregion
}
