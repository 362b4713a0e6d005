using System;
using Amazon.S3;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using Ninject;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    /// <summary>Provides an Amazon S3 client based on the provided S3 credential and configuration.</summary>
    [CLSCompliant(false)]
    public class AmazonS3ClientProvider : Provider<AmazonS3Client>
    {
        /// <summary>
        /// Each instance keeps the credential and configuration passed to its own constructor.
        /// </summary>
        private readonly S3Credential _s3Credential;
        private readonly S3Configuration _s3Configuration;

        /// <summary>Instantiate a new instance of <see cref="AmazonS3ClientProvider"/>.</summary>
        /// <param name="s3Credential">an instance of <see cref="S3Credential"/></param>
        /// <param name="s3Configuration">an instance of <see cref="S3Configuration"/></param>
        public AmazonS3ClientProvider(S3Credential s3Credential, S3Configuration s3Configuration = null)
        {
            _s3Credential = s3Credential;
            _s3Configuration = s3Configuration ?? new S3Configuration();
        }

        /// <inheritdoc/>
        protected override AmazonS3Client CreateInstance(IContext context)
        {
            return Create();
        }

        /// <summary>Creates a new instance of Amazon S3 client.</summary>
        /// <returns>an instance of <see cref="AmazonS3Client"/></returns>
        public AmazonS3Client Create()
        {
            // Any failure while building the client yields a NullAmazonS3Client instead of an
            // exception.
            try
            {
                return Translate();
            }
            catch
            {
                return new NullAmazonS3Client();
            }
        }

        /// <summary>Translate Amazon S3 credential into Amazon S3 Client.</summary>
        /// <returns>an instance of <see cref="AmazonS3Client"/></returns>
        private AmazonS3Client Translate()
        {
            // A client is built only when both keys are non-blank; otherwise the caller gets a
            // NullAmazonS3Client rather than null.
            if (_s3Credential != null && !string.IsNullOrWhiteSpace(_s3Credential.AccessKey) && !string.IsNullOrWhiteSpace(_s3Credential.SecretKey))
            {
                var accessKey = _s3Credential.AccessKey;
                var secretKey = _s3Credential.SecretKey;
                var config = new AmazonS3Config { ServiceURL = _s3Configuration.ServiceUrl };

                return new AmazonS3Client(accessKey, secretKey, config);
            }
            else
            {
                return new NullAmazonS3Client();
            }
        }
    }

    [CLSCompliant(false)]
    public class NullAmazonS3Client : AmazonS3Client
    {
        public NullAmazonS3Client() : base(string.Empty, string.Empty, Amazon.RegionEndpoint.USEast1)
        {
        }
    }
}
