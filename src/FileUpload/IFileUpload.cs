using Microsoft.AspNetCore.Http;

namespace EvmeLio.FileUpload
{
    public interface IFileUpload
    {
        #region Methods
        void UploadFileInAWSWithTinify(IFormFile file, string FileName, string FileFullName, string bucketSubName);

        void UploadFileAsync(string FileFullName, IFormFile file, string FileName, string bucketSubName);

        void UploadFileToServerAsync(string FileFullName, IFormFile file);

        void DeleteFileAsync(string FileName, string bucketSubName);

        #endregion
    }
}
