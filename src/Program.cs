/*
 * Command-line entry point that turns one PPF file, or every *.ppf file in a folder, into a .txt
 * report beside it. Options can appear anywhere in the arguments, but the source is always the
 * last argument. Each input gets its own LayoutParser or Parser, chosen by -l or --layout. Because
 * Read handles its own errors, one bad file does not stop the rest.
 */
using System.Text;

namespace PpfParser;

internal sealed class Program
{
    private static void Main(string[] args)
    {
        // Help is recognized only as the first argument and case-sensitively, unlike -t and -l.
        if (args.Length == 0 || args[0].Equals("-h", StringComparison.Ordinal) ||
            args[0].Equals("--help", StringComparison.Ordinal))
        {
            WriteHelp();
            return;
        }

        // Unhandled exceptions are written to standard output, not to the error stream.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        RunCommandLine(args);
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) =>
        Console.WriteLine(e.ToString());

    private static void RunCommandLine(string[] args)
    {
        string[]? inputs = null;
        string[]? outputs = null;

        // Flag matching ignores case; the truncate flag reaches only Parser.
        bool truncateArrays = args.Any(item => item.Equals("-t", StringComparison.OrdinalIgnoreCase)) ||
            args.Any(item => item.Equals("--truncate", StringComparison.OrdinalIgnoreCase));
        bool layoutParse = args.Any(item => item.Equals("-l", StringComparison.OrdinalIgnoreCase)) ||
            args.Any(item => item.Equals("--layout", StringComparison.OrdinalIgnoreCase));

        string input = args[^1];
        if (Directory.Exists(input))
        {
            // Searches the top folder only; subfolders are not included.
            inputs = Directory.GetFiles(input, "*.ppf");
            outputs = new string[inputs.Length];
            for (int i = 0; i < inputs.Length; i++)
            {
                outputs[i] = Path.ChangeExtension(inputs[i], ".txt");
            }
        }
        else if (File.Exists(input))
        {
            inputs = [input];
            // ChangeExtension adds the dot itself, so "txt" here gives the same path as ".txt"
            // above.
            outputs = [Path.ChangeExtension(input, "txt")];
        }

        // A source that is neither a folder nor a file leaves inputs null, so nothing runs and no
        // message is shown.
        if ((inputs is not null) && (outputs is not null) && (inputs.Length != 0) && (inputs.Length == outputs.Length))
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                // Skips an input whose report path would equal its own, for example a source named
                // data.txt, so the source is not overwritten.
                if (!string.IsNullOrEmpty(outputs[i]) && inputs[i] != outputs[i])
                {
                    if (layoutParse)
                    {
                        var parser = new LayoutParser(inputs[i], outputs[i]);
                        parser.Read();
                    }
                    else
                    {
                        var parser = new Parser(inputs[i], outputs[i], truncateArrays);
                        parser.Read();
                    }
                }
            }
        }
    }

    private static void WriteHelp()
    {
        var sb = new StringBuilder();
        sb.AppendLine("Create text version of PPF file(s).");
        sb.AppendLine("Usage: ppfparser.exe [options] source");
        sb.AppendLine();
        sb.Append("source"); sb.Append('\t'); sb.Append('\t');
        sb.AppendLine("Specifies the file or folder of PPF files to be parsed.");
        sb.AppendLine();
        sb.AppendLine("Options");
        sb.Append("-h|--help"); sb.Append('\t');
        sb.AppendLine("Displays help.");
        sb.Append("-l|--layout"); sb.Append('\t');
        sb.AppendLine("Displays only header, trailer, and metadata identification.");
        sb.Append("-t|--truncate"); sb.Append('\t');
        sb.AppendLine("Array output will be limited to the first 10 elements. Not used for the --layout option.");
        Console.WriteLine(sb.ToString());
    }
}
