/*
 * Access key pair, region system name and bucket for FileUpload's S3 calls, as the tests fill
 * them.
 */
namespace ZenviVexAdminModels.UtilityModel
{
    public class AWSConfig
    {
        public string AWSAccessKeyId { get; set; }

        public string AWSSecretAccessKey { get; set; }

        public string Region { get; set; }

        public string BucketName { get; set; }
    }
}
