// Stand-in for UnityEngine.WWWForm: text fields and binary (file) parts, encoded as
// application/x-www-form-urlencoded, or multipart/form-data when a binary part is present.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string fileName, string mimeType)> _fields
            = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
            => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
            => _fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        /// <summary>
        /// Unity's WWWForm exposes the body through its data property and the content type through
        /// headers; this stub has neither, and hands both out through this internal Encode instead.
        /// </summary>
        internal byte[] Encode(out string contentType)
        {
            if (_fields.All(f => f.fileName == null))
            {
                contentType = "application/x-www-form-urlencoded";
                return Encoding.ASCII.GetBytes(string.Join("&", _fields.Select(f =>
                    Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
            }
            string boundary = Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            var body = new MemoryStream();
            void Write(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                body.Write(bytes, 0, bytes.Length);
            }
            foreach (var (name, data, fileName, mimeType) in _fields)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"");
                Write(fileName == null ? "\r\n\r\n" : $"; filename=\"{fileName}\"\r\nContent-Type: {mimeType}\r\n\r\n");
                body.Write(data, 0, data.Length);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            return body.ToArray();
        }
    }
}
