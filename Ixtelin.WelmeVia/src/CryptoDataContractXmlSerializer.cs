/*
 * Reads and writes DataContractSerializer XML wrapped in AES encryption, with the key and IV
 * decoded from base64 installer settings on every call. Each deserialize overload first tries to
 * decrypt the input and parse the result. On any exception it parses the same input again as plain
 * XML, and only if that also fails does it log and return null. Both full serialize overloads
 * encrypt: the file form writes ciphertext to disk, and the string form returns base64 ciphertext
 * that DeserializeString reads back. The shorter overloads supply tab-indented UTF-8 CRLF writer
 * settings or an empty known-type list and delegate to the full overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using log4net;

namespace Ixtelin.WelmeVia
{
	public class CryptoDataContractXmlSerializer : IXmlSerializer
	{
		private readonly ILog logger;
		/// <summary>
		/// Read through InstallerSettings on every access, so a changed setting takes effect on the
		/// next call; a fixed fallback string is used when the setting is null. It must decode from
		/// base64 to 16 bytes, one 128-bit AES block, or assigning aes.IV throws.
		/// </summary>
		private static string iv => InstallerSettings.Get("InstallerDataIV") ?? "BASE64_AES_IV_PLACEHOLDER";
		/// <summary>
		/// Must decode from base64 to a valid AES key length (16, 24 or 32 bytes), or assigning
		/// aes.Key throws. Each caller handles that failure its own way: deserialize falls back to
		/// plain XML, file serialize rethrows, string serialize returns an empty string.
		/// </summary>
		private static string key => InstallerSettings.Get("InstallerDataKey") ?? "BASE64_AES_KEY_PLACEHOLDER";

		public CryptoDataContractXmlSerializer(ILog logger)
		{
			this.logger = logger;
		}

		public TType DeserializeBytes<TType>(byte[] data) where TType : class
		{
			return this.DeserializeBytes<TType>(data, new List<Type>());
		}

		/// <summary>
		/// Any failure in key setup, decryption or parsing sends control to the plain-XML attempt.
		/// A parse that succeeds but yields a root that is not TType gives null through the as
		/// cast, and the fallback never runs.
		/// </summary>
		public TType DeserializeBytes<TType>(byte[] data, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);
				Aes aes = Aes.Create();
				aes.BlockSize = 128;
				aes.KeySize = 256;
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(iv);

				using (MemoryStream stream = new MemoryStream(data))
				{
					using (CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						// ReadObject pulls straight from the CryptoStream, so bad padding from a
						// wrong key or from unencrypted input surfaces as an exception here.
						result = serializer.ReadObject(cryptoStream) as TType;
					}
				}
			}
			catch (Exception)
			{
				// Only this overload logs the first failure; the path and string overloads retry
				// silently.
				this.logger?.Debug($"Trying to deserialize again");

				try
				{
					DataContractSerializer serializerNoEncrypt = new DataContractSerializer(typeof(TType), knownTypes);
					using (MemoryStream stream = new MemoryStream(data))
					{
						// The same bytes are parsed without decryption, so plain XML input loads
						// through the same call.
						result = serializerNoEncrypt.ReadObject(stream) as TType;
					}
				}
				catch (Exception e)
				{
					result = null;
					this.logger?.Error("Error deserializing bytes", e);
				}
			}

			return result;
		}

		public TType DeserializePath<TType>(string path) where TType : class
		{
			return this.DeserializePath<TType>(path, new List<Type>());
		}

		/// <summary>
		/// Same two-stage read as DeserializeBytes, but from a file. The decrypted stream is
		/// decoded to text by StreamReader, which defaults to UTF-8 with byte-order-mark detection.
		/// A missing file fails both attempts, so the result is a logged null.
		/// </summary>
		public TType DeserializePath<TType>(string path, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);
				Aes aes = Aes.Create();
				aes.BlockSize = 128;
				aes.KeySize = 256;
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(iv);

				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					using (CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						using (StreamReader cryptoStreamReader = new StreamReader(cryptoStream))
						{
							using (XmlReader reader = XmlReader.Create(cryptoStreamReader))
							{
								result = serializer.ReadObject(reader) as TType;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				try
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);
					// The file is reopened from the start by a new reader, because the first
					// stream was consumed and disposed.
					using (XmlReader reader = XmlReader.Create(path))
					{
						result = serializer.ReadObject(reader) as TType;
					}
				}
				catch (Exception e)
				{
					result = null;
					this.logger?.Error("Error deserializing path", e);
				}
			}

			return result;
		}

		public TType DeserializeString<TType>(string data) where TType : class
		{
			return this.DeserializeString<TType>(data, new List<Type>());
		}

		/// <summary>
		/// Expects base64 ciphertext as produced by the string Serialize overloads. Plain XML input
		/// such as &lt;Item/&gt; fails Convert.FromBase64String at the '&lt;' character, so it goes
		/// straight to the plain parse.
		/// </summary>
		public TType DeserializeString<TType>(string data, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);
				Aes aes = Aes.Create();
				aes.BlockSize = 128;
				aes.KeySize = 256;
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(iv);

				byte[] dataBytes = Convert.FromBase64String(data);
				using (MemoryStream stream = new MemoryStream(dataBytes))
				{
					using (CryptoStream cstream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						using (XmlReader xmlReader = XmlReader.Create(new StreamReader(cstream)))
						{
							result = serializer.ReadObject(xmlReader) as TType;
						}
					}
				}
			}
			catch (Exception)
			{
				try
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);
					// The original string, not the decoded bytes, is parsed here as XML text.
					using (TextReader reader = new StringReader(data))
					{
						using (XmlReader xmlReader = XmlReader.Create(reader))
						{
							result = serializer.ReadObject(xmlReader) as TType;
						}
					}
				}
				catch (Exception e)
				{
					result = null;

					if (this.logger != null)
					{
						this.logger.Error("Error deserializing string", e);
					}
				}
			}

			return result;
		}

		public void Serialize<TType>(TType data, string path) where TType : class
		{
			XmlWriterSettings xmlSerializerSettings = new XmlWriterSettings
			{
				IndentChars = "\t",
				Encoding = Encoding.UTF8,
				Indent = true,
				NewLineChars = "\r\n"
			};

			this.Serialize(data, path, new List<Type>(), xmlSerializerSettings);
		}

		public void Serialize<TType>(TType data, string path, IList<Type> knownTypes) where TType : class
		{
			XmlWriterSettings xmlSerializerSettings = new XmlWriterSettings
			{
				IndentChars = "\t",
				Encoding = Encoding.UTF8,
				Indent = true,
				NewLineChars = "\r\n"
			};

			this.Serialize(data, path, knownTypes, xmlSerializerSettings);
		}

		public void Serialize<TType>(TType data, string path, XmlWriterSettings settings) where TType : class
		{
			this.Serialize(data, path, new List<Type>(), settings);
		}

		/// <summary>
		/// FileMode.Create replaces any existing file before anything is written, so a failure part
		/// way can leave a truncated or partly written file. Errors are logged and then rethrown,
		/// unlike the deserialize methods, which swallow them.
		/// </summary>
		public void Serialize<TType>(TType data, string path, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class
		{
			DataContractSerializer serializer;

			// Use known types if specified, otherwise don't bother with them.
			if (knownTypes != null && knownTypes.Any())
			{
				serializer = new DataContractSerializer(typeof(TType), knownTypes);
			}
			else
			{
				serializer = new DataContractSerializer(typeof(TType));
			}

			try
			{
				Aes aes = Aes.Create();
				aes.BlockSize = 128;
				aes.KeySize = 256;
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(iv);

				// Disposal runs inner to outer: the XmlWriter flushes into the CryptoStream, whose
				// disposal writes the final padded block before the FileStream closes.
				using (FileStream filestream = new FileStream(path, FileMode.Create))
				{
					using (CryptoStream cstream = new CryptoStream(filestream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						using (XmlWriter writer = XmlWriter.Create(cstream, settings))
						{
							serializer.WriteObject(writer, data);
						}
					}
				}
			}
			catch (Exception e)
			{
				if (this.logger != null)
				{
					this.logger.Error("Error serializing", e);
				}

				throw;
			}
		}

		/// <summary>
		/// Builds the whole XML text in memory, then encrypts its UTF-8 bytes and returns them as
		/// base64. Any failure is logged and yields string.Empty, so callers cannot tell an error
		/// from empty output by exception.
		/// </summary>
		public string Serialize<TType>(TType data, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class
		{
			DataContractSerializer serializer;

			// Use known types if specified, otherwise don't bother with them.
			if (knownTypes != null && knownTypes.Any())
			{
				serializer = new DataContractSerializer(typeof(TType), knownTypes);
			}
			else
			{
				serializer = new DataContractSerializer(typeof(TType));
			}

			string result;

			try
			{
				string xml;
				// An XmlWriter over a StringWriter takes its encoding from the writer, so
				// settings.Encoding does not change the text produced here; the bytes encrypted
				// below are always UTF-8.
				using (StringWriter sw = new StringWriter())
				{
					using (XmlWriter xw = XmlWriter.Create(sw, settings))
					{
						serializer.WriteObject(xw, data);
					}
					xml = sw.ToString();
				}

				Aes aes = Aes.Create();
				aes.BlockSize = 128;
				aes.KeySize = 256;
				aes.Key = Convert.FromBase64String(key);
				aes.IV = Convert.FromBase64String(iv);

				byte[] dataBytes;
				using (MemoryStream stream = new MemoryStream())
				{
					using (CryptoStream cstream = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] buffer = Encoding.UTF8.GetBytes(xml);
						cstream.Write(buffer, 0, buffer.Length);
						// Pushes the padded last block into the MemoryStream. ToArray is called
						// inside the using, before CryptoStream disposal would flush it, so
						// without this call the last block would be missing.
						cstream.FlushFinalBlock();
						dataBytes = stream.ToArray();
					}
				}

				result = Convert.ToBase64String(dataBytes);
			}
			catch (Exception e)
			{
				if (this.logger != null)
				{
					this.logger.Error("Error serializing", e);
				}

				result = string.Empty;
			}

			return result;
		}

		public string Serialize<TType>(TType data) where TType : class
		{
			XmlWriterSettings xmlSerializerSettings = new XmlWriterSettings
			{
				IndentChars = "\t",
				Encoding = Encoding.UTF8,
				Indent = true,
				NewLineChars = "\r\n"
			};

			return this.Serialize(data, new List<Type>(), xmlSerializerSettings);
		}

		public string Serialize<TType>(TType data, IList<Type> knownTypes) where TType : class
		{
			XmlWriterSettings xmlSerializerSettings = new XmlWriterSettings
			{
				IndentChars = "\t",
				Encoding = Encoding.UTF8,
				Indent = true,
				NewLineChars = "\r\n"
			};

			return this.Serialize(data, knownTypes, xmlSerializerSettings);
		}

		public string Serialize<TType>(TType data, XmlWriterSettings settings) where TType : class
		{
			return this.Serialize(data, new List<Type>(), settings);
		}
	}
}
