// Stand-in for the FluentCommandLineParser package (namespace Fclp), which the NuGet registry here
// does not serve. Written from its callers in MailerService and FentaRa, with only what they call.
namespace Fclp
{
    using System;
    using System.Collections.Generic;

    public interface IFluentCommandLineParser
    {
        CommandLineOption<T> Setup<T>(char shortOption, string longOption);
        CommandLineOption<T> Setup<T>(string shortOption, string longOption);
        CommandLineParserResult Parse(string[] args);
    }

    public interface ICommandLineOption
    {
        string ShortName { get; }
        string LongName { get; }
        bool IsRequired { get; }
        void Bind(string value);
    }

    /// <summary>
    /// One option: -s value or --long value. Its callback gets the value converted to T.
    /// </summary>
    public class CommandLineOption<T> : ICommandLineOption
    {
        private Action<T> callback;

        public CommandLineOption(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; }
        public string LongName { get; }
        public bool IsRequired { get; private set; }

        public CommandLineOption<T> Callback(Action<T> callback)
        {
            this.callback = callback;
            return this;
        }

        public CommandLineOption<T> Required()
        {
            IsRequired = true;
            return this;
        }

        public void Bind(string value)
        {
            callback?.Invoke((T)Convert.ChangeType(value, typeof(T)));
        }
    }

    public class CommandLineParserResult
    {
        public bool HasErrors { get { return ErrorText.Length > 0; } }
        public string ErrorText { get; internal set; } = "";
    }

    public class FluentCommandLineParser : IFluentCommandLineParser
    {
        private readonly List<ICommandLineOption> options = new List<ICommandLineOption>();

        public CommandLineOption<T> Setup<T>(char shortOption, string longOption)
        {
            return Setup<T>(shortOption.ToString(), longOption);
        }

        public CommandLineOption<T> Setup<T>(string shortOption, string longOption)
        {
            var option = new CommandLineOption<T>(shortOption, longOption);
            options.Add(option);
            return option;
        }

        /// <summary>
        /// Options that no Setup names are passed over. Every option that is present gets its
        /// callback, even when another one is in error.
        /// </summary>
        public CommandLineParserResult Parse(string[] args)
        {
            var result = new CommandLineParserResult();
            var errors = new List<string>();
            foreach (var option in options)
            {
                // Only "-short value" and "--long value" are matched here, while the package also
                // accepts a "/" prefix and "=" or ":" between option and value.
                int index = Array.FindIndex(args, a => a == "-" + option.ShortName || a == "--" + option.LongName);
                if (index < 0)
                {
                    if (option.IsRequired)
                        errors.Add("Required option " + Describe(option) + " is missing.");
                }
                else if (index + 1 >= args.Length || IsOption(args[index + 1]))
                {
                    errors.Add("Option " + Describe(option) + " has no value.");
                }
                else
                {
                    option.Bind(args[index + 1]);
                }
            }
            result.ErrorText = string.Join(" ", errors);
            return result;
        }

        private static bool IsOption(string arg)
        {
            return arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
        }

        private static string Describe(ICommandLineOption option)
        {
            return "-" + option.ShortName + " (--" + option.LongName + ")";
        }
    }
}
