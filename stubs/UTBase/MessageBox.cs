// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// Console message box used by the host to show messages and ask yes/no questions.
using System;

namespace UTBase.Core
{
    /// <summary>Shows messages on Console.Out and reads answers from Console.In.</summary>
    public class MessageBox
    {
        private readonly object _sync = new object();

        public void ShowMessage(string text)
        {
            lock (_sync)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Asks a yes/no question. "y", "yes", "是" mean yes; "n", "no", "否" mean no;
        /// no input (end of stream), an empty line or anything else gives <paramref name="defaultAnswer"/>.
        /// </summary>
        public bool AskQuestion(string text, bool defaultAnswer)
        {
            lock (_sync)
            {
                Console.Out.WriteLine(text + (defaultAnswer ? " [Y/n]" : " [y/N]"));
                Console.Out.Flush();

                string line;
                try
                {
                    line = Console.In.ReadLine();
                }
                catch (Exception)
                {
                    line = null;
                }

                if (line == null)
                {
                    return defaultAnswer;
                }

                switch (line.Trim().ToLowerInvariant())
                {
                    case "y":
                    case "yes":
                    case "是":
                        return true;
                    case "n":
                    case "no":
                    case "否":
                        return false;
                    default:
                        return defaultAnswer;
                }
            }
        }
    }
}
