/*
 * Contract for saving an uploaded form file locally, uploading it to S3 with or without Tinify
 * compression, and deleting an S3 object by name.
 */
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace EvmeLio.FileUpload
{
    public interface IFileUpload
    {
        #region Methods
        Task UploadFileInAWSWithTinify(IFormFile file, string FileName, string FileFullName, string bucketSubName);

        Task UploadFileAsync(string FileFullName, IFormFile file, string FileName, string bucketSubName);

        Task UploadFileToServerAsync(string FileFullName, IFormFile file);

        Task DeleteFileAsync(string FileName, string bucketSubName);

        #endregion
    }
}
