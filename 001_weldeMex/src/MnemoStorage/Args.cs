/*
 * Holds an argument list read from Windows-1251 text, either from a file or from an in-memory
 * buffer.
 */
using System;
using weldeMex.ksMnemoView;
using System.IO;
using System.Text;

namespace weldeMex.MnemoStorage
{
    public class Args
    {
        public string[] args;
        public string line = "";
        private Encoding _encoding = Encoding.GetEncoding(1251);

        public Args()
        {
        }

        /// <summary>
        /// line is the file's whole trimmed text. args comes from MnemoView.GetArgs on the file
        /// name, not from line.
        /// </summary>
        public Args(string fileName)
        {
            line = File.ReadAllText(fileName, _encoding).Trim();
            args = MnemoView.GetArgs(fileName);
        }

        /// <summary>
        /// Lines are joined with no separator before being parsed into args.
        /// </summary>
        public Args(byte[] bytes)
        {
            line = "";
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(ms, _encoding))
                {
                    while (!reader.EndOfStream)
                        line += reader.ReadLine();
                }
            }
            args = MnemoView.ParseArgs(line);
        }
    }
}
