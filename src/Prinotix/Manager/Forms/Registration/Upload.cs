using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace Prinotix.Manager.Forms.Registration
{
    /// <summary>
    /// Provides methods for uploading files over HTTP using multipart form data.
    /// </summary>
    /// <remarks>See the UploadFiles method for details on how files and form fields are included in the
    /// multipart request. This class is designed for scenarios where standard file upload mechanisms, such as browser
    /// forms, cannot be used.</remarks>
    internal static class Upload
    {
        /// <summary>
        /// Uploads one or more files to the specified address using an HTTP POST request with multipart/form-data content type.
        /// </summary>
        /// <param name="address">The URL to which the files will be uploaded. Must be a valid HTTP or HTTPS endpoint.</param>
        /// <param name="values">A collection of additional form fields to include in the upload. Each key-value pair is sent as a separate
        /// form field.</param>
        /// <param name="files">An array of file paths specifying the files to upload. Each file must exist at the specified path and be
        /// accessible.</param>
        /// <returns>A byte array containing the response from the server. If no files are specified, returns an empty byte array.</returns>
        public static byte[] UploadFiles(string address, NameValueCollection values, params string[] files)
        {
            // When there are no files, nothing is sent at all, including the form fields, and an
            // empty response is returned.
            if (files == null || files.Length == 0) return System.Array.Empty<byte>();

            WebRequest request = WebRequest.Create(address);
            request.Method = "POST";
            // The boundary is built from the current tick count in hex. It must not appear inside
            // any uploaded file, since it is used as the separator between parts.
            string boundary = string.Format("---------------------------{0}", System.DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo));
            request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
            // The header declares the boundary without its leading dashes, while every part
            // delimiter in the body carries the extra "--" prefix.
            boundary = string.Format("--{0}", boundary);

            using (Stream stream = request.GetRequestStream())
            {
                // values must not be null, or enumerating its keys throws. Field values are
                // written as UTF-8, but the headers are ASCII, so non-ASCII key names are altered.
                foreach (string key in values.Keys)
                {
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(boundary + System.Environment.NewLine);
                    stream.Write(buffer, 0, buffer.Length);
                    buffer = System.Text.Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", key, System.Environment.NewLine));
                    stream.Write(buffer, 0, buffer.Length);
                    buffer = System.Text.Encoding.UTF8.GetBytes(values[key] + System.Environment.NewLine);
                    stream.Write(buffer, 0, buffer.Length);
                }

                foreach (string file in files)
                {
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(boundary + System.Environment.NewLine);
                    stream.Write(buffer, 0, buffer.Length);
                    // The field name and the file name are both the bare file name, so two files
                    // with the same name in different folders produce duplicate fields.
                    buffer = System.Text.Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", System.IO.Path.GetFileName(file), System.IO.Path.GetFileName(file), System.Environment.NewLine));
                    stream.Write(buffer, 0, buffer.Length);
                    buffer = System.Text.Encoding.ASCII.GetBytes(string.Format("Content-Type: application/octet-stream{0}{0}", System.Environment.NewLine));
                    stream.Write(buffer, 0, buffer.Length);

                    // FileShare.ReadWrite allows files that another process still has open for
                    // writing, such as active logs, to be read.
                    using (Stream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        fileStream.CopyTo(stream);
                    }

                    // A line break must end each file's content before the next boundary; without
                    // it, the boundary would run into the file data.
                    buffer = System.Text.Encoding.ASCII.GetBytes(System.Environment.NewLine);
                    stream.Write(buffer, 0, buffer.Length);
                }

                // The closing delimiter appends "--" to the boundary. The request stream must be
                // disposed before GetResponse is called, or the request body is never completed.
                byte[] trailer = System.Text.Encoding.ASCII.GetBytes(boundary + "--");
                stream.Write(trailer, 0, trailer.Length);
            }

            using (WebResponse response = request.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // GetResponseStream may return null, in which case the result is an empty
                        // array. An HTTP error status makes GetResponse throw instead.
                        stream?.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            }
        }
    }
}
