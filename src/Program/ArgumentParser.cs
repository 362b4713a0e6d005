/*
 * Looks up option values in a command-line argument array, trying each configured prefix in front
 * of each option name. A value can follow the option after a colon in the same argument or come as
 * the next argument, while a boolean option only has to be present. Prefixes, arguments and the
 * comparison mode are fixed at construction and reused by every Parse call.
 */
using System;
using System.Linq;

namespace BrisaTec.Sys.Io.Cloud.Program
{
    internal class ArgumentParser
    {
        private readonly string[] _args;
        private readonly StringComparison _comparisonType;
        private readonly string[] _prefixes;

        public ArgumentParser(string[] prefixes, string[] args, StringComparison comparisonType)
        {
            _prefixes = prefixes;
            _args = args;
            _comparisonType = comparisonType;
        }

        /// <summary>
        /// Options are aliases tried in order, and the first one that yields a value wins. The
        /// result is null when nothing matched, and the string "true" when a boolean option is
        /// present.
        /// </summary>
        public string Parse(bool isBooleanOption, params string[] options)
        {
            return Parse(_prefixes, _args, _comparisonType, isBooleanOption, options);
        }

        private string Parse(string[] prefixes, string[] args, StringComparison comparisonType, bool isBooleanOption, params string[] options)
        {
            string parsed = null;

            foreach (var option in options)
            {
                if (option == null)
                {
                    continue;
                }

                // For example, prefixes "/" and "-" with option "cloud" give "/cloud" and
                // "-cloud", tried in that order.
                var possibleOptions = prefixes.Select(x => x + option).ToArray();

                foreach (var possibleOption in possibleOptions)
                {
                    if (isBooleanOption)
                    {
                        parsed = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).FirstOrDefault();

                        if (parsed == null)
                        {
                            continue;
                        }
                        else
                        {
                            parsed = "true";
                            break;
                        }
                    }
                    else
                    {
                        // /cloud:s3
                        parsed = args.SkipWhile(i => !i.StartsWith(possibleOption + ":", comparisonType)).FirstOrDefault();
                        // Strips the prefix, the option and the colon, so "/cloud:s3" yields "s3".
                        // "/cloud:" yields an empty string, which still counts as found.
                        parsed = parsed?.Substring((possibleOption + ":").Length, parsed.Length - (possibleOption + ":").Length);

                        if (parsed != null)
                        {
                            break;
                        }

                        // /cloud s3
                        parsed = args.SkipWhile(i => !string.Equals(i, possibleOption, comparisonType)).Skip(1).FirstOrDefault();

                        // For "/cloud s3" this takes the argument after the match. If the option
                        // is the last argument, nothing follows it and the next prefix is tried.
                        if (parsed != null)
                        {
                            break;
                        }
                    }
                }

                // Removes at most one leading and one trailing double quote, each on its own, so a
                // value quoted on one side only loses just that quote.
                if (parsed != null && parsed.StartsWith("\""))
                {
                    parsed = parsed.Substring(1);
                }

                if (parsed != null && parsed.EndsWith("\""))
                {
                    parsed = parsed.Substring(0, parsed.Length - 1);
                }

                if (parsed != null)
                {
                    return parsed;
                }
            }

            return null;
        }
    }
}
