/*
 * Describes the startup command-line options as a CommandLineParser options class. Each property
 * is bound to a short and a long switch, and every switch is optional. Format turns a filled
 * instance back into an argument string.
 */
using CommandLine;
using CommandLine.Text;

namespace Startup
{
    public class CommandLine 
    {
        [Option('i', "input", Required = false, HelpText = "Open file name")]
        public string FileName { get; set; }

        [Option('r', "retry", Required = false, HelpText = "retry open")]
        public string Retry { get; set; }

        /// <summary>
        /// Enum-typed options such as this and SceneMode are parsed by enum member name.
        /// </summary>
        [Option('a', "aspect", Required = false, HelpText = "The scene aspect")]
        public SceneAspectRatio AspectRatio { get; set; }

        [Option('w', "width", Required = false, HelpText = "The scene width")]
        public int width { get; set; }

        [Option('h', "height", Required = false, HelpText = "The scene height")]
        public int height { get; set; }

        [Option('f', "fps", Required = false, HelpText = "The scene fps")]
        public float fps { get; set; }

        /// <summary>
        /// Boolean options are flags that take no value: when the switch is present, the property
        /// is true.
        /// </summary>
        [Option('c', "custom", Required = false, HelpText = "The scene custom")]
        public bool custom { get; set; }

        [Option('s', "interlaced", Required = false, HelpText = "interlaced scan")]
        public bool IsInterlaced { get; set; }

        [Option('m', "mode", Required = false, HelpText = "The scene mode")]
        public SceneMode SceneMode { get; set; }

        public string Format()
        {
            // Does the reverse of parsing, emitting switches for the current property values with
            // the shared default parser settings.
            return Parser.Default.FormatCommandLine(this);
        }
    }
}
