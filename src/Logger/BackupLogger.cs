using System.Collections.Generic;
using System.IO;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Logger
{
    /// <summary>
    /// One value written to the backup log.
    /// </summary>
    public class BackUpData
    {
        private readonly string _label;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackUpData"/> class with no value.
        /// </summary>
        public BackUpData()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackUpData"/> class.
        /// </summary>
        /// <param name="label">The text written before the value.</param>
        /// <param name="data">The value.</param>
        public BackUpData(string label, string data)
        {
            _label = label;
            Data = data;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Data { get; set; }

        internal string Text
        {
            get { return _label + Data; }
        }
    }

    /// <summary>
    /// Writes a line of every value saved to the backup log in the backup directory.
    /// </summary>
    public static class BackupLogger
    {
        private const string BackupFileName = "FrsBackup.txt";
        private static readonly object Padlock = new object();

        /// <summary>
        /// Appends one line of the given values, joined by the separator, to the backup log.
        /// </summary>
        /// <param name="identifierData">The identifier values of the plot.</param>
        /// <param name="traitData">The trait values of the plot.</param>
        /// <param name="otherData">Any other values.</param>
        /// <param name="listSeparator">The separator of the values.</param>
        public static void WriteBackUp(BackUpData[] identifierData, BackUpData[] traitData, BackUpData[] otherData,
            string listSeparator)
        {
            var values = new List<string>();
            foreach (var data in new[] { identifierData, traitData, otherData })
            {
                foreach (var item in data)
                {
                    values.Add(item.Text);
                }
            }

            string directory = SystemData.Instance.BackupDirectory;
            lock (Padlock)
            {
                Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, BackupFileName),
                    string.Join(listSeparator, values.ToArray()) + System.Environment.NewLine);
            }
        }
    }
}
