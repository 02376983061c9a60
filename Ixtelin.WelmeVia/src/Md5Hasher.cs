/*
 * Produces MD5 digests of byte arrays, of ISerializable objects converted to bytes with
 * BinaryFormatter, and of file contents, and formats them as uppercase hex. Most failures are
 * logged and reported as an empty byte array, which BuildHashString turns into an empty string.
 * The exception is a TargetInvocationException while hashing a file: it is rethrown, and
 * GetHashStringFromFile turns it into the FipsEnabled flag.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace Ixtelin.WelmeVia
{
	public class Md5Hasher : IHasher
	{
		private readonly ILog logger;

		public Md5Hasher(ILog logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Serializes with BinaryFormatter, rewinds, and reads the whole stream back; the int cast
		/// limits this to streams under 2 GB. Any failure returns an empty array instead of
		/// throwing.
		/// </summary>
		public byte[] ConvertObjectToBytes<T>(T data) where T : ISerializable
		{
			byte[] result;

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(stream, data);
					stream.Position = 0;
					using (BinaryReader reader = new BinaryReader(stream))
					{
						result = reader.ReadBytes((int)stream.Length);
					}
				}
			}
			catch (Exception e)
			{
				result = new byte[0];

				if (logger != null)
				{
					logger.Error("Error converting object to bytes", e);
				}
			}

			return result;
		}

		public byte[] GetHashBytes(byte[] data)
		{
			byte[] result;

			try
			{
				using (MD5 md5 = MD5.Create())
				{
					result = md5.ComputeHash(data);
				}
			}
			catch (Exception e)
			{
				result = new byte[0];

				if (logger != null)
				{
					logger.Error("Error getting hash bytes", e);
				}
			}

			return result;
		}

		public byte[] GetHashBytes<T>(T data) where T : ISerializable
		{
			byte[] result = this.ConvertObjectToBytes(data);
			// An empty array means conversion failed, so it is passed through without hashing; MD5
			// of empty input would produce a real 16-byte digest and hide the failure.
			return result.Length > 0 ? GetHashBytes(result) : result;
		}

		public byte[] GetHashBytesFromFile(string filepath)
		{
			byte[] result;

			try
			{
				using (MD5 md5 = MD5.Create())
				{
					using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
					{
						result = md5.ComputeHash(stream);
					}
				}
			}
			catch (TargetInvocationException e)
			{
				result = new byte[0];
				this.logger?.Warn($"Message: possible Fips issue and Fips is enabled. Exception: {e.Message}");
				if (e.InnerException != null)
				{
					this.logger?.Warn(e.Message);
				}
				throw;
			}
			catch (Exception e)
			{
				result = new byte[0];
				this.logger?.Error("Error getting hash bytes from file", e);
			}

			return result;
		}

		public string GetHashString<T>(T data) where T : ISerializable
		{
			byte[] result = this.GetHashBytes(data);
			return this.BuildHashString(result);
		}

		public string GetHashString(byte[] data)
		{
			byte[] result = GetHashBytes(data);
			return this.BuildHashString(result);
		}

		/// <summary>
		/// HashString stays empty when hashing fails. FipsEnabled is set only for a rethrown
		/// TargetInvocationException that has an inner exception, so other file errors give an
		/// empty string with the flag unset.
		/// </summary>
		public HashData GetHashStringFromFile(string filepath)
		{
			byte[] hashBytes = new byte[0];
			HashData hashData = new HashData();
			try
			{
				hashBytes = this.GetHashBytesFromFile(filepath);
			}
			catch (TargetInvocationException e)
			{
				if (e.InnerException != null)
				{
					hashData.FipsEnabled = true;
				}
			}
			hashData.HashString = this.BuildHashString(hashBytes);
			return hashData;
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF". A 16-byte MD5
		/// digest gives 32 characters, and an empty array gives string.Empty.
		/// </summary>
		private string BuildHashString(byte[] bytes)
		{
			string result = string.Empty;

			if (bytes.Length > 0)
			{
				StringBuilder builder = new StringBuilder();
				foreach (byte b in bytes)
				{
					builder.Append(b.ToString("X2"));
				}
				result = builder.ToString();
			}

			return result;
		}
	}
}
