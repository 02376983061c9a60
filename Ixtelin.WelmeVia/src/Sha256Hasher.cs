using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace Ixtelin.WelmeVia
{
    public class Sha256Hasher : IHasher
    {
        private readonly ILog logger;

        public Sha256Hasher(ILog logger)
        {
            this.logger = logger;
        }

        private byte[] GetHashBytesFromFile(string filepath)
        {
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    return sha256.ComputeHash(stream);
                }
            }
            catch (Exception e)
            {
                logger?.Error("Error getting hash bytes from file", e);
                return new byte[0];
            }
        }

        public HashData GetHashStringFromFile(string filepath)
        {
            return new HashData { HashString = BuildHashString(GetHashBytesFromFile(filepath)) };
        }

        private static string BuildHashString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }
    }

    public class Hashers : IHashers
    {
        public Hashers(ILog logger)
        {
            Md5Hasher = new Md5Hasher(logger);
            Sha256Hasher = new Sha256Hasher(logger);
        }

        public IHasher Md5Hasher { get; }

        public IHasher Sha256Hasher { get; }
    }
}
