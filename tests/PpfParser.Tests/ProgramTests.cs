/*
 * Drives the parser program end to end as a user would. Each test builds a PPF byte image with
 * PpfWriter and writes it into a temporary directory owned by the test instance. It then invokes
 * the assembly entry point with command-line arguments and compares the .txt report written beside
 * the input. Console output is captured only to check the help text; every other assertion reads
 * the report file. The tests cover help, full, truncated and layout reports, folder input, and
 * errors during parsing.
 */
using System.Text;

namespace PpfParser.Tests;

/// <summary>
/// Runs the program through its entry point with the arguments a user types and reads the report it
/// writes beside the input. One class, so the console is never redirected by two tests at once.
/// </summary>
public sealed class ProgramTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own directory, so reports from different tests never collide;
    /// Dispose removes it with all its contents.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("ppfparser-");

    public void Dispose() => _dir.Delete(true);

    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    /// <summary>
    /// Concatenates the four bytes BitConverter gives for each float in order, so Floats(4, 8)
    /// yields 8 bytes.
    /// </summary>
    private static byte[] Floats(params float[] values) => [.. values.SelectMany(BitConverter.GetBytes)];

    /// <summary>One block of each data type, an unknown tag, 1 x 3 longitudinal and 1 x 2 transverse floats.</summary>
    private static byte[] Road() => new PpfWriter()
        .Block(258, PpfWriter.String, -1, "Title", Ascii("Main St\0\0"))
        .Int(512, 1).Int(514, 3).Int(513, 1).Int(515, 2)
        .Block(516, PpfWriter.Double, -1, "", BitConverter.GetBytes(250.0))
        .Block(518, PpfWriter.Single, 2, "", Floats(4, 8))
        .Block(9999, PpfWriter.Int8, -1, "Flag", [7])
        .Build(10, 20, 30, 40, 50);

    /// <summary>
    /// Creates the parent directory first, so nested names such as "sub/c.ppf" can be written too.
    /// </summary>
    private string Write(string name, byte[] bytes)
    {
        string path = Path.Combine(_dir.FullName, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// Swaps Console.Out for a StringWriter and restores it in finally, so a throwing run cannot
    /// leave the console redirected for later tests.
    /// </summary>
    private static string Run(params string[] args)
    {
        var console = new StringWriter();
        TextWriter previous = Console.Out;
        Console.SetOut(console);
        try
        {
            // The entry point takes the string array as its single parameter, hence args is
            // wrapped in an object array.
            typeof(Parser).Assembly.EntryPoint!.Invoke(null, [args]);
        }
        finally
        {
            Console.SetOut(previous);
        }
        return console.ToString();
    }

    /// <summary>
    /// Normalises line endings so the expected text can use "\n" on any platform.
    /// </summary>
    private static string Report(string input) =>
        File.ReadAllText(Path.ChangeExtension(input, ".txt")).ReplaceLineEndings("\n");

    [Fact]
    public void Help_IsPrintedForNoArgumentOrAHelpFlagFirst()
    {
        string input = Write("road.ppf", Road());

        Assert.Contains("Usage: ppfparser.exe [options] source", Run());
        Assert.Contains("-t|--truncate", Run("--help"));
        Assert.Contains("-l|--layout", Run("-h", input));
        // A help flag in first place wins over the source that follows it, so no report is written
        // for it.
        Assert.False(File.Exists(Path.ChangeExtension(input, ".txt")));
    }

    [Fact]
    public void FullReport_PrintsHeaderEveryBlockSamplesAndTrailer()
    {
        string input = Write("road.ppf", Road());

        Run(input);

        // The string value "Main St\0\0" has Count 9, its raw byte length, but prints as "Main St"
        // without the trailing NULs. Tag 9999 prints with no name after its number.
        Assert.Equal("""
            Signature:           ENTR
            Version:             2.0
            """ + "\0\n" + """
            Software Version:    release3
            Metadata Offset:     32
            Longitudinal Offset: 243
            Transverse Offset:   0
            Metadata Count:      8

            Tag:         258 - SectionTitle
            Data type:   String
            Array size:  -1
            Count:       9
            Name length: 5
            Name:        Title
            Value:       Main St

            Tag:         512 - NumLongChannels
            Data type:   Int32
            Array size:  -1
            Count:       4
            Name length: 0
            Value:       1

            Tag:         514 - NumLongPoints
            Data type:   Int32
            Array size:  -1
            Count:       4
            Name length: 0
            Value:       3

            Tag:         513 - NumTransverseChannels
            Data type:   Int32
            Array size:  -1
            Count:       4
            Name length: 0
            Value:       1

            Tag:         515 - NumTransversePoints
            Data type:   Int32
            Array size:  -1
            Count:       4
            Name length: 0
            Value:       2

            Tag:         516 - SampleInterval
            Data type:   Double
            Array size:  -1
            Count:       8
            Name length: 0
            Value:       250

            Tag:         518 - LongSensorSpacing
            Data type:   Single
            Array size:  2
            Count:       8
            Name length: 0
            Values:
            4
            8

            Tag:         9999
            Data type:   Int8
            Array size:  -1
            Count:       1
            Name length: 4
            Name:        Flag
            Value:       7

            Longitudinal data
            Values:
            10
            20
            30

            Transverse data
            Values:
            40
            50

            Trailer:
            @@@

            """, Report(input));
    }

    [Fact]
    public void TruncatedReport_CutsArraysAndSamplesAtTenAndSkipsTheRest()
    {
        // Twelve ints, twelve tab-separated strings and twelve longitudinal samples (101 to 112)
        // each exceed the limit of 10. No transverse counts are set, so no transverse section
        // appears.
        string input = Write("long.ppf", new PpfWriter()
            .Block(528, PpfWriter.Int32, 12, "", [.. Enumerable.Range(1, 12).SelectMany(BitConverter.GetBytes)])
            .Block(529, PpfWriter.String, 12, "", Ascii("a\tb\tc\td\te\tf\tg\th\ti\tj\tk\tl"))
            .Int(512, 1).Int(514, 12)
            .Build([.. Enumerable.Range(101, 12).Select(i => (float)i)]));

        Run("-t", input);

        string report = Report(input);
        Assert.Contains("Values:      (limit 10)\n1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n\nTag:         529", report);
        Assert.Contains("Values:      (limit 10)\na\nb\nc\nd\ne\nf\ng\nh\ni\nj\n\nTag:         512", report);
        // Only samples 101 to 110 are printed, and the trailer follows straight after them.
        Assert.EndsWith("Longitudinal data\nValues:      (limit 10)\n" +
            string.Concat(Enumerable.Range(101, 10).Select(i => $"{i}\n")) + "\nTrailer:\n@@@\n", report);
    }

    [Fact]
    public void FullReport_SkipsEmptySlotsAndSplitsStringArraysOnTabs()
    {
        // Blocks with array size 0 print no value lines, so the next tag follows directly after
        // "Name length".
        string input = Write("slots.ppf", new PpfWriter()
            .Block(520, PpfWriter.Double, 0, "", new byte[8])
            .Block(521, PpfWriter.String, 2, "", Ascii("left\tright"))
            .Block(530, PpfWriter.Int32, 0, "", new byte[4])
            .Block(512, PpfWriter.Int32, 1, "", BitConverter.GetBytes(5))
            .Build());

        Run(input);

        string report = Report(input);
        Assert.Contains("Name length: 0\n\nTag:         521", report);
        Assert.Contains("Values:\nleft\nright\n\nTag:         530", report);
        Assert.Contains("Name length: 0\n\nTag:         512", report);
        // The array form of a count tag sets no sample size, so the trailer follows at once.
        Assert.EndsWith("Values:\n5\n\nTrailer:\n@@@\n", report);
    }

    [Fact]
    public void LayoutReport_ListsTagsAndFindsEveryBlockComplete()
    {
        string input = Write("road.ppf", Road());

        Run("--layout", input);

        string report = Report(input);
        // Tag numbers are right-aligned so "Tag:  258" lines up with "Tag: 9999". The unknown tag
        // shows its block name "Flag" instead of a known tag name.
        Assert.Contains("Metadata Count:      8\n\nTag:  258 - SectionTitle\nTag:  512 - NumLongChannels\n", report);
        Assert.Contains("Tag:  518 - LongSensorSpacing\nTag: 9999 - Flag\n", report);
        // The byte counts follow from the sample counts: 1 x 3 floats is 12 bytes and 1 x 2 floats
        // is 8 bytes.
        Assert.EndsWith("""

            Longitudinal data: 12 bytes (complete)

            Transverse Data: 8 bytes (complete)

            Trailer: @@@ (complete)

            """, report);
    }

    [Fact]
    public void LayoutReport_MarksBlocksAgainstTheFileLength()
    {
        // Only the SampleInterval tag is set, so both sample blocks have no size and report "none
        // specified" while the trailer is still found.
        string empty = Write("empty.ppf", new PpfWriter().Int(516, 1).Build());
        // Drops the last 11 bytes, which are the 8 of transverse data and the 3 of the trailer.
        // The longitudinal block stays complete.
        string cut = Write("cut.ppf", Road()[..^11]);

        Run("-l", empty);
        Run("-l", cut);

        Assert.EndsWith("""
            Longitudinal data: 0 bytes (none specified)

            Transverse Data: 0 bytes (none specified)

            Trailer: @@@ (complete)

            """, Report(empty));
        Assert.EndsWith("""
            Longitudinal data: 12 bytes (complete)

            Transverse Data: 8 bytes (incomplete)

            Trailer: 0 bytes (incorrect length)

            """, Report(cut));
    }

    [Fact]
    public void Folder_ReportsEachTopLevelPpfWithFlagsInAnyCase()
    {
        string first = Write("a.ppf", Road());
        string second = Write("b.ppf", Road());
        string other = Write("notes.dat", Road());
        string nested = Write(Path.Combine("sub", "c.ppf"), Road());

        // The flag is matched regardless of case.
        Run("--TRUNCATE", _dir.FullName);

        Assert.Contains("Values:      (limit 10)\n4\n8\n", Report(first));
        // Identical input bytes give identical reports.
        Assert.Equal(Report(first), Report(second));
        // Only .ppf files directly in the folder get a report; other extensions and subfolders are
        // skipped.
        Assert.False(File.Exists(Path.ChangeExtension(other, ".txt")));
        Assert.False(File.Exists(Path.ChangeExtension(nested, ".txt")));
    }

    [Fact]
    public void Errors_GoIntoTheReportAndTheRunGoesOn()
    {
        // The first 40 bytes cut the file short, so parsing runs out of data partway through.
        string broken = Write("a.ppf", Road()[..40]);
        string good = Write("b.ppf", Road());
        string text = Write("keep.txt", Ascii("left alone"));

        Run(_dir.FullName);
        Run(text);

        // The exception is written into the broken file's own report, and the next file in the
        // folder is still processed.
        Assert.Contains("System.IO.EndOfStreamException", Report(broken));
        Assert.EndsWith("Trailer:\n@@@\n", Report(good));
        // Running a .txt source leaves that file's text unchanged.
        Assert.Equal("left alone", File.ReadAllText(text));
    }
}
