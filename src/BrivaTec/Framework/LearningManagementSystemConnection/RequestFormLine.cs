using System.Text;

namespace BrivaTec.Framework.LearningManagementSystemConnection
{
    /// <summary>
    /// One part of a multipart form sent to the LMS: a plain field, or a file with its name.
    /// </summary>
    public class RequestFormLine
    {
        public RequestFormLine(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public RequestFormLine(string name, byte[] content, string fileName)
        {
            Name = name;
            Content = content;
            FileName = fileName;
        }

        /// <summary>
        /// Text content is stored as UTF-8 bytes and sent as a file.
        /// </summary>
        public RequestFormLine(string name, string content, string fileName) : this(name, Encoding.UTF8.GetBytes(content), fileName)
        {
        }

        public string Name { get; }

        public string Value { get; }

        public byte[] Content { get; }

        public string FileName { get; }

        /// <summary>
        /// A line counts as a file only when it has content, so a file built with null bytes is
        /// sent as a plain field.
        /// </summary>
        public bool IsFile => Content != null;
    }
}
