/*
 * Stores uploaded form files. Both upload methods first write the upload to the local path
 * FileFullName. One then stores a Tinify-compressed copy into S3 through Tinify's store call, and
 * the other uploads the file unchanged with the S3 TransferUtility. A further method only saves
 * locally, and another deletes an S3 object. The S3 calls build a new client from the configured
 * keys and region and keep it in a static field shared by all instances. The local copy is left on
 * disk after an upload.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using ZenviVexAdminModels.UtilityModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using TinifyAPI;

namespace EvmeLio.FileUpload
{
    public class FileUpload : IFileUpload
    {
        Configrations _Configrations { get; }

        /// <summary>
        /// Every upload or delete call overwrites this field, so concurrent calls on any instance
        /// replace each other's client reference.
        /// </summary>
        private static IAmazonS3 s3Client;

        public FileUpload(IOptions<Configrations> Configrations)
        {
            _Configrations = Configrations.Value;
        }

        public async Task UploadFileInAWSWithTinify(IFormFile file, string FileName, string FileFullName, string bucketSubName)
        {
            try
            {
                // Tinify.Key is static, so this sets the key for every Tinify call in the process.
                Tinify.Key = _Configrations.TinifyAPIKey;

                // File.Create truncates any existing file at FileFullName.
                using (FileStream fs = File.Create(FileFullName))
                {
                    await file.CopyToAsync(fs);
                    await fs.FlushAsync();
                    await fs.DisposeAsync();
                }

                // The local file is sent to Tinify once, and the result is then both written back
                // over the local file and stored to S3.
                var FileSource = Tinify.FromFile(FileFullName);

                // Expires is set one year ahead in an invariant-culture RFC 1123 style, and a
                // max-age of 31536000 is 365 × 86400 seconds, matching that year.
                var dcHeader = new Dictionary<string, string>()
            {
                { "Expires", DateTime.UtcNow.AddYears(1).ToString("ddd, dd MMM yyy HH':'mm':'ss 'GMT'", CultureInfo.InvariantCulture) },
                {"Cache-Control", "public, max-age=31536000"},
            };
                await FileSource.ToFile(FileFullName);
                // Tinify writes the compressed image directly to S3 at bucket + sub-name + / +
                // file name. For a BucketName of media, a bucketSubName of /logos and a FileName
                // of a.png, the path is media/logos/a.png.
                await FileSource.Store(new
                {
                    service = "s3",
                    aws_access_key_id = _Configrations.AWSConfig.AWSAccessKeyId,
                    aws_secret_access_key = _Configrations.AWSConfig.AWSSecretAccessKey,
                    region = _Configrations.AWSConfig.Region,
                    path = _Configrations.AWSConfig.BucketName + bucketSubName + "/" + FileName,
                    headers = dcHeader

                });
            }
            catch (AccountException e)
            {
                // AccountException signals the failed requests because of the account usage limit or payload size limit.
                throw;
            }
            catch (TinifyAPI.ClientException e)
            {
                // ClientException indicates client errors reported by the Tinify API.
                throw;
            }
            catch (TinifyAPI.ServerException e)
            {
                // ServerException refers to temporary Tinify API problems..
                throw;
            }
            catch (ConnectionException e)
            {
                // ConnectionException indicates network problems.
                throw;
            }
            catch (System.Exception e)
            {
                // Another problem occured.
                throw;
            }
        }

        /// <summary>
        /// Uploads the locally saved file unchanged; the sub-name is appended to the bucket name,
        /// and FileName becomes the object key.
        /// </summary>
        public async Task UploadFileAsync(string FileFullName, IFormFile file, string FileName, string bucketSubName)
        {
            s3Client = new AmazonS3Client(_Configrations.AWSConfig.AWSAccessKeyId, _Configrations.AWSConfig.AWSSecretAccessKey, Amazon.RegionEndpoint.GetBySystemName(_Configrations.AWSConfig.Region));

            using (FileStream fs = File.Create(FileFullName))
            {
                // The copy here is synchronous and finishes before the upload starts.
                file.CopyTo(fs);
                fs.Flush();
                fs.Dispose();
            }

            try
            {
                var fileTransferUtility = new
                      TransferUtility(s3Client);

                // Objects go to infrequent-access storage with a public-read ACL. A PartSize of
                // 6291456 is 6 × 1024 × 1024 bytes, the part size used for multipart uploads.
                var fileTransferUtilityRequest = new TransferUtilityUploadRequest()
                {
                    BucketName = _Configrations.AWSConfig.BucketName + bucketSubName,
                    FilePath = FileFullName,
                    StorageClass = S3StorageClass.StandardInfrequentAccess,
                    PartSize = 6291456, // 6 MB.
                    Key = FileName,
                    CannedACL = S3CannedACL.PublicRead
                };

                fileTransferUtilityRequest.Headers["Expires"] = DateTime.UtcNow.AddYears(1).ToString("ddd, dd MMM yyy HH':'mm':'ss 'GMT'", CultureInfo.InvariantCulture);
                fileTransferUtilityRequest.Headers["Cache-Control"] = "public, max-age=31536000";


                // Any failure propagates unchanged, because each catch rethrows with throw, which
                // keeps the original stack trace.
                await fileTransferUtility.UploadAsync(fileTransferUtilityRequest);
            }
            catch (AccountException e)
            {
                // AccountException signals the failed requests because of the account usage limit or payload size limit.
                throw;
            }
            catch (TinifyAPI.ClientException e)
            {
                // ClientException indicates client errors reported by the Tinify API.
                throw;
            }
            catch (TinifyAPI.ServerException e)
            {
                // ServerException refers to temporary Tinify API problems..
                throw;
            }
            catch (ConnectionException e)
            {
                // ConnectionException indicates network problems.
                throw;
            }
            catch (System.Exception e)
            {
                // Another problem occured.
                throw;
            }
        }

        /// <summary>
        /// Writes the upload to FileFullName only and sends nothing to S3.
        /// </summary>
        public async Task UploadFileToServerAsync(string FileFullName, IFormFile file)
        {
            using (FileStream fs = File.Create(FileFullName))
            {
                await file.CopyToAsync(fs);
                await fs.FlushAsync();
                await fs.DisposeAsync();
            }
        }

        /// <summary>
        /// Deletes the object FileName from the same bucket plus sub-name combination used when
        /// uploading, with a freshly created client.
        /// </summary>
        public async Task DeleteFileAsync(string FileName, string bucketSubName)
        {
            s3Client = new AmazonS3Client(_Configrations.AWSConfig.AWSAccessKeyId, _Configrations.AWSConfig.AWSSecretAccessKey, Amazon.RegionEndpoint.GetBySystemName(_Configrations.AWSConfig.Region));

            try
            {
                var dcDeleteObjectRequest = new DeleteObjectRequest()
                {
                    BucketName = _Configrations.AWSConfig.BucketName + bucketSubName,
                    Key = FileName
                };

                await s3Client.DeleteObjectAsync(dcDeleteObjectRequest);
            }

            catch (AmazonS3Exception e)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw;
            }
        }
    }
}
