/*
 * Holds a temporary access key, secret, session token and expiration, along with the target stream
 * name, region and the client IP reported by the credential service. One constructor takes the
 * stream name and region directly. The other parses both from a Kinesis stream ARN with a regex
 * and throws on text that does not match. The GetIncompleteException overloads build an
 * IxtelinBigDataException that names each missing field. Callers use them when a credential
 * response is partial.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Amazon;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;

namespace Ixtelin.WelmeVia
{
    public class KinesisCredential
    {
        public KinesisCredential(string accessKeyId, string secretAccessKey, string sessionToken, DateTime expiration, string streamName, RegionEndpoint endpoint)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            SessionToken = sessionToken;
            Expiration = expiration;
            Endpoint = endpoint;
            StreamName = streamName;
        }

        public KinesisCredential(string accessKeyId, string secretAccessKey, string sessionToken, DateTime expiration, string streamARN)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            SessionToken = sessionToken;
            Expiration = expiration;
            // Region group allows word characters and hyphens; the account field must match
            // exactly; the stream name allows only word characters, so a name with a hyphen or dot
            // fails.
            Regex kinesisARNRegex = new Regex(@"^arn:aws:kinesis:(?<endpoint>[\w-]+):000000000000:stream/(?<streamname>\w+)$");
            var match = kinesisARNRegex.Match(streamARN);
            // A null ARN makes Regex.Match throw ArgumentNullException before this check.
            if (!match.Success)
                throw new FormatException("The kinesis ARN format error: " + streamARN);
            // The region text is passed straight to the SDK lookup.
            Endpoint = RegionEndpoint.GetBySystemName(match.Groups["endpoint"].Value);
            StreamName = match.Groups["streamname"].Value;
        }

        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }

        public string SessionToken { get; set; }

        /// <summary>
        /// MinValue is treated as "missing" by the GetIncompleteException checks.
        /// </summary>
        public DateTime Expiration { get; set; }

        public string StreamName { get; set; }

        public RegionEndpoint Endpoint { get; set; }

        /// <summary>
        /// Not set by either constructor; the credential provider assigns it afterwards.
        /// </summary>
        public string ClientIp { get; set; }

        /// <summary>
        /// Example: a null key and a MinValue expiration give "KinesisCredential is incompleted,
        /// Lack of AccessKeyId,Lack of Expiration,".
        /// </summary>
        public static IxtelinBigDataException GetIncompleteException(string accessKeyId, string secretAccessKey, string sessionToken, DateTime expiration, string streamARN)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(accessKeyId))
            {
                sb.Append("Lack of AccessKeyId,");
            }
            if (string.IsNullOrEmpty(secretAccessKey))
            {
                sb.Append("Lack of SecretAccessKey,");
            }
            if (string.IsNullOrEmpty(sessionToken))
            {
                sb.Append("Lack of SessionToken,");
            }
            if (expiration == DateTime.MinValue)
            {
                sb.Append("Lack of Expiration,");
            }
            if (string.IsNullOrEmpty(streamARN))
            {
                sb.Append("Lack of StreamARN");
            }
            // With nothing missing it still returns an exception object, with a "full" message;
            // throwing is left to the caller.
            if (sb.Length > 0)
            {
                return new IxtelinBigDataException($"KinesisCredential is incompleted, {sb}");
            }
            else
            {
                return new IxtelinBigDataException("KinesisCredential is full.");
            }
        }

        /// <summary>
        /// Same checks as the ARN overload, plus a null endpoint; a missing stream name and
        /// endpoint together read "Lack of StreamNameLack of Endpoint".
        /// </summary>
        public static IxtelinBigDataException GetIncompleteException(string accessKeyId, string secretAccessKey, string sessionToken, DateTime expiration, string streamName, Amazon.RegionEndpoint endpoint)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(accessKeyId))
            {
                sb.Append("Lack of AccessKeyId,");
            }
            if (string.IsNullOrEmpty(secretAccessKey))
            {
                sb.Append("Lack of SecretAccessKey,");
            }
            if (string.IsNullOrEmpty(sessionToken))
            {
                sb.Append("Lack of SessionToken,");
            }
            if (expiration == DateTime.MinValue)
            {
                sb.Append("Lack of Expiration,");
            }
            if (string.IsNullOrEmpty(streamName))
            {
                sb.Append("Lack of StreamName");
            }
            if (endpoint == null)
            {
                sb.Append("Lack of Endpoint");
            }
            if (sb.Length > 0)
            {
                return new IxtelinBigDataException($"KinesisCredential is incompleted, {sb}");
            }
            else
            {
                return new IxtelinBigDataException("KinesisCredential is full.");
            }
        }

        /// <summary>
        /// Only the IP, endpoint, stream name and expiration are included; the key, secret and
        /// token stay out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"IP={ClientIp}, Endpoint={Endpoint}, StreamName={StreamName}, Expiration={Expiration}";
        }
    }
}
