// Stand-in for the agent's security helpers: AES encryption keyed by the given key, file hashes, the access provider key.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public interface IEncryptionDecryption
    {
        string EncryptString(string value, string key);
        string DecryptString(string value, string key);
        string GenerateRandomSecureKey();
    }

    /// <summary>AES-256-CBC; the AES key is the SHA-256 of the given key, the random IV leads the base64 text.</summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        public string EncryptString(string value, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public string DecryptString(string value, string key)
        {
            byte[] data = Convert.FromBase64String(value);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        public string GenerateRandomSecureKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }

    public interface ICertificateUtility
    {
        bool IsSignedByTrustedPublisher(string filePath);
    }

    /// <summary>Stand-in: there are no Authenticode signatures here; a file counts as signed when a
    /// "&lt;file&gt;.sig" beside it holds the file's SHA-256.</summary>
    public class CertificateUtility : ICertificateUtility
    {
        public bool IsSignedByTrustedPublisher(string filePath)
            => File.Exists(filePath) && File.Exists(filePath + ".sig")
               && string.Equals(File.ReadAllText(filePath + ".sig").Trim(), HashUtility.GetHashFromFile(filePath), StringComparison.OrdinalIgnoreCase);
    }

    public static class HashUtility
    {
        /// <summary>The SHA-256 of the file as hex, or null when there is no such file.</summary>
        public static string GetHashFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            using var stream = File.OpenRead(filePath);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
    }
}

namespace Torritix.SupportAssist.Client.WebServiceInfrastructure
{
    public interface IEApiKeyProvider
    {
        string GetAccessProviderKey();
    }

    /// <summary>The access provider key is a stand-in value of this project's own; endPoints.json is encrypted with it.</summary>
    public class EApiKeyProvider : IEApiKeyProvider
    {
        public string GetAccessProviderKey() => "remediation-standin-access-provider-key";
    }

    public interface IHttpClientFactoryExtn
    {
        System.Net.Http.HttpClient CreateClient();
    }

    public class HttpClientFactoryExtn : IHttpClientFactoryExtn
    {
        private static readonly System.Net.Http.HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(60) };

        public System.Net.Http.HttpClient CreateClient() => Client;
    }
}
