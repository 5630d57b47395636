// Stand-in for the Tinify client, whose package is not served here and whose server can't be reached.
// Written from FileUpload's calls alone: it compresses the image on this machine with SkiaSharp
// and stores it in S3 with AWSSDK.S3.
using Amazon.S3;
using Amazon.S3.Model;
using SkiaSharp;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TinifyAPI
{
    public static class Tinify
    {
        public static string Key { get; set; }

        /// <summary>
        /// Compresses on this machine by decoding the file and re-encoding it in its own format at
        /// quality 75; the Tinify client instead sends the image to the Tinify service.
        /// </summary>
        public static Source FromFile(string path)
        {
            if (string.IsNullOrEmpty(Key))
                throw new AccountException("No API key set");

            using (var data = SKData.CreateCopy(File.ReadAllBytes(path)))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                    throw new ClientException("File is no image");
                using (var image = SKImage.FromEncodedData(data))
                using (var compressed = image.Encode(codec.EncodedFormat, 75))
                {
                    if (compressed == null)
                        throw new ClientException("Unsupported image type");
                    return new Source(compressed.ToArray());
                }
            }
        }
    }

    public class Source
    {
        private readonly byte[] compressed;

        public Source(byte[] compressed)
        {
            this.compressed = compressed;
        }

        public Task ToFile(string path)
        {
            return File.WriteAllBytesAsync(path, compressed);
        }

        /// <summary>
        /// Writes straight to S3 through AWSSDK with the given keys, whereas in Tinify the Tinify
        /// service does the upload; here only "s3" is accepted.
        /// </summary>
        public async Task Store(object options)
        {
            object Option(string name) => options.GetType().GetProperty(name)?.GetValue(options);

            if ((string)Option("service") != "s3")
                throw new ClientException("Unsupported storage service");
            var path = ((string)Option("path")).Split('/', 2);
            var s3Client = new AmazonS3Client((string)Option("aws_access_key_id"), (string)Option("aws_secret_access_key"),
                Amazon.RegionEndpoint.GetBySystemName((string)Option("region")));
            var request = new PutObjectRequest
            {
                BucketName = path[0],
                Key = path[1],
                InputStream = new MemoryStream(compressed)
            };
            if (Option("headers") is IDictionary<string, string> headers)
            {
                foreach (var header in headers)
                    request.Headers[header.Key] = header.Value;
            }
            await s3Client.PutObjectAsync(request);
        }
    }

    public class AccountException : System.Exception
    {
        public AccountException(string message) : base(message)
        {
        }
    }

    public class ClientException : System.Exception
    {
        public ClientException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Neither ServerException nor ConnectionException is ever thrown by this stub.
    /// </summary>
    public class ServerException : System.Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }

    public class ConnectionException : System.Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }
}
