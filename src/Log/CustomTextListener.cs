namespace BraleLin.Log
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Represents a custom text writer trace listener.
    /// </summary>
    public class CustomTextListener : TextWriterTraceListener
    {
        /// <summary>
        /// Initializes a new instance of the CustomTextListener class.
        /// </summary>
        /// <param name="fileName">Название файла.</param>
        public CustomTextListener(string fileName) : base(fileName) {}

        /// <summary>
        /// Writes the current time in place of the given string.
        /// </summary>
        /// <param name="message">The given string.</param>
        public override void Write(string message)
        {
            base.Write(string.Format("{0} : ", DateTime.Now));
            Flush();
        }

        /// <summary>
        /// Writes the given string with a new line.
        /// </summary>
        /// <param name="message">The given string to write.</param>
        public override void WriteLine(string message)
        {
            base.WriteLine(message);
            Flush();
        }
    }
}
