/*
 * Tests FileUpload against moto_server, which emulates S3 locally, and against the Tinify stub,
 * which also writes to S3. MotoFixture starts moto once for the class and points the AWS SDK at it
 * through a process-wide environment variable before any client is built. The fixture then creates
 * bucket bkt, and the tests read back or probe stored objects through the fixture's own client.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using SkiaSharp;
using TinifyAPI;
using Xunit;
using ZenviVexAdminModels.UtilityModel;

namespace EvmeLio.Tests
{
    /// <summary>Starts moto_server, the S3 stand-in, on 127.0.0.1 and points the AWS SDK at it.</summary>
    public sealed class MotoFixture : IDisposable
    {
        private readonly Process moto;

        public IAmazonS3 S3 { get; }

        public MotoFixture()
        {
            var port = LocalServer.FreePort();
            try
            {
                // Both output streams are redirected here and drained asynchronously below, so
                // moto never blocks on a full pipe.
                moto = Process.Start(new ProcessStartInfo("moto_server", $"-H 127.0.0.1 -p {port}") { RedirectStandardOutput = true, RedirectStandardError = true });
            }
            catch (Win32Exception e)
            {
                // Process.Start throws Win32Exception when the executable cannot be found or
                // started; it is rethrown with a clearer message.
                throw new InvalidOperationException("moto_server, the S3 stand-in of these tests, is not installed", e);
            }
            moto.BeginOutputReadLine();
            moto.BeginErrorReadLine();
            LocalServer.WaitUntilListening(port);
            // Process-wide, so the clients created inside FileUpload and the stub also send their
            // S3 requests to moto, not AWS.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", $"http://127.0.0.1:{port}");
            S3 = new AmazonS3Client("test", "test", RegionEndpoint.USEast1);
            // The bucket named in the tests' FileUpload settings; the bucket "missing" is never
            // created.
            S3.PutBucketAsync("bkt").Wait();
        }

        public bool Exists(string key)
        {
            try
            {
                // Wait wraps failures in AggregateException. An S3 error such as not-found becomes
                // false, while any other failure propagates.
                S3.GetObjectMetadataAsync("bkt", key).Wait();
                return true;
            }
            catch (AggregateException e) when (e.InnerException is AmazonS3Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes, and WaitForExit returns once moto has exited.
            moto.Kill(true);
            moto.WaitForExit();
        }
    }

    public class FileUploadTests : IClassFixture<MotoFixture>
    {
        private readonly MotoFixture moto;
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets a fresh FileUpload;
        /// the Tinify key is non-empty, as the stub requires.
        /// </summary>
        private readonly FileUpload.FileUpload fileUpload = new FileUpload.FileUpload(Options.Create(new Configrations
        {
            TinifyAPIKey = "tinify-key",
            AWSConfig = new AWSConfig { AWSAccessKeyId = "test", AWSSecretAccessKey = "test", Region = "us-east-1", BucketName = "bkt" }
        }));

        public FileUploadTests(MotoFixture moto)
        {
            this.moto = moto;
        }

        private static IFormFile Upload(byte[] content, string name)
        {
            // Wraps in-memory bytes as an uploaded form file with field name "file".
            return new FormFile(new MemoryStream(content), 0, content.Length, "file", name);
        }

        private static string TempPath(string name)
        {
            // Each call makes a new unique temporary directory, so tests never share a path.
            return Path.Combine(Directory.CreateTempSubdirectory("evmelio").FullName, name);
        }

        private static byte[] Read(GetObjectResponse response)
        {
            var content = new MemoryStream();
            response.ResponseStream.CopyTo(content);
            return content.ToArray();
        }

        [Fact]
        public async Task UploadsFileToServer()
        {
            var path = TempPath("saved.txt");
            var content = "saved on disk"u8.ToArray();

            await fileUpload.UploadFileToServerAsync(path, Upload(content, "saved.txt"));

            Assert.Equal(content, File.ReadAllBytes(path));
        }

        [Fact]
        public async Task UploadsFileToS3SubFolder()
        {
            var content = "quarterly report"u8.ToArray();
            // Under French culture the Expires header must still be an HTTP date ending in GMT,
            // which checks that its formatting ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");

            // The folder "/sub" has a leading slash, yet the key is expected as "sub/report.txt".
            await fileUpload.UploadFileAsync(TempPath("report.txt"), Upload(content, "report.txt"), "report.txt", "/sub");

            var stored = await moto.S3.GetObjectAsync("bkt", "sub/report.txt");
            Assert.Equal(content, Read(stored));
            Assert.Equal(S3StorageClass.StandardInfrequentAccess, stored.StorageClass);
            Assert.Equal("public, max-age=31536000", stored.Headers.CacheControl);
            Assert.EndsWith("GMT", stored.ExpiresString);
        }

        [Fact]
        public async Task CompressesImageWithTinifyAndStoresItInS3()
        {
            var path = TempPath("photo.png");
            byte[] png;
            // A solid 40×30 PNG built in memory, so no image file is needed on disk.
            using (var bitmap = new SKBitmap(40, 30))
            {
                bitmap.Erase(SKColors.Teal);
                png = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }

            await fileUpload.UploadFileInAWSWithTinify(Upload(png, "photo.png"), "photo.png", path, "/sub");

            var stored = await moto.S3.GetObjectAsync("bkt", "sub/photo.png");
            var storedBytes = Read(stored);
            using (var image = SKBitmap.Decode(storedBytes))
            {
                // Compression is expected to keep the 40×30 size.
                Assert.Equal((40, 30), (image.Width, image.Height));
            }
            Assert.Equal("public, max-age=31536000", stored.Headers.CacheControl);
            // The bytes in S3 must equal the local file, so the same compressed result goes to
            // both places.
            Assert.Equal(storedBytes, File.ReadAllBytes(path));
        }

        [Fact]
        public async Task DeletesFileFromS3()
        {
            // Placed through the fixture's client, so only the deletion goes through FileUpload.
            await moto.S3.PutObjectAsync(new PutObjectRequest { BucketName = "bkt", Key = "sub/old.txt", ContentBody = "old" });

            // The name and folder are expected to combine into the key "sub/old.txt".
            await fileUpload.DeleteFileAsync("old.txt", "/sub");

            Assert.False(moto.Exists("sub/old.txt"));
        }

        [Fact]
        public async Task ReportsFailuresToTheCaller()
        {
            // Has no Tinify key and points at bucket "missing", which moto never holds.
            var missingBucket = new FileUpload.FileUpload(Options.Create(new Configrations
            {
                AWSConfig = new AWSConfig { AWSAccessKeyId = "test", AWSSecretAccessKey = "test", Region = "us-east-1", BucketName = "missing" }
            }));

            // Text bytes named .png: the stub finds no image codec and throws ClientException,
            // which must reach the caller unwrapped.
            await Assert.ThrowsAsync<ClientException>(() => fileUpload.UploadFileInAWSWithTinify(Upload("not an image"u8.ToArray(), "notes.png"), "notes.png", TempPath("notes.png"), "/sub"));
            // Calls on the absent bucket are expected to surface AmazonS3Exception, with an empty
            // folder.
            await Assert.ThrowsAsync<AmazonS3Exception>(() => missingBucket.UploadFileAsync(TempPath("report.txt"), Upload("report"u8.ToArray(), "report.txt"), "report.txt", ""));
            await Assert.ThrowsAsync<AmazonS3Exception>(() => missingBucket.DeleteFileAsync("report.txt", ""));
        }
    }
}
