/*
 * Settings for FileUpload: a Tinify API key plus the S3 settings.
 */
namespace ZenviVexAdminModels.UtilityModel
{
    public class Configrations
    {
        public string TinifyAPIKey { get; set; }

        public AWSConfig AWSConfig { get; set; }
    }
}
