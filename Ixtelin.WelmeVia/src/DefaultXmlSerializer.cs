/*
 * Reads and writes XML with XmlSerializer and no encryption, and calls the IPrePostSerialize hooks
 * on objects that implement them, just before serializing and just after deserializing.
 * Deserialize methods always get their serializer from a process-wide cache keyed by type names.
 * Serialize methods use that cache only when extra types are given and otherwise construct a
 * serializer directly. Deserialize failures are logged and return null, file serialize logs and
 * rethrows, and string serialize logs and returns an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace Ixtelin.WelmeVia
{
	public class DefaultXmlSerializer : IXmlSerializer
	{
		private readonly ILog logger;

		// XmlSerializer keeps the code it generates only when built without extra types, so the
		// serializers built with them are kept here, one per type and extra types.
		private static readonly ConcurrentDictionary<string, XmlSerializer> serializers = new ConcurrentDictionary<string, XmlSerializer>();

		public DefaultXmlSerializer(ILog logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// The key is the assembly-qualified name of type followed by each extra type, joined by
		/// '|'. For example, Foo with extras [A, B] gives "Foo…|A…|B…". Order counts, so [B, A]
		/// builds a second serializer. A null knownTypes makes ToArray throw, which the deserialize
		/// callers turn into a logged null.
		/// </summary>
		private static XmlSerializer GetSerializer(Type type, IEnumerable<Type> knownTypes)
		{
			Type[] extraTypes = knownTypes.ToArray();
			string key = string.Join("|", new[] { type }.Concat(extraTypes).Select(t => t.AssemblyQualifiedName));
			// Under contention GetOrAdd may run the factory more than once, but only one
			// serializer is stored and returned to every caller.
			return serializers.GetOrAdd(key, _ => new XmlSerializer(type, extraTypes));
		}

		public TType DeserializeBytes<TType>(byte[] data) where TType : class
		{
			return this.DeserializeBytes<TType>(data, new List<Type>());
		}

		public TType DeserializeBytes<TType>(byte[] data, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				XmlSerializer serializer = GetSerializer(typeof(TType), knownTypes);
				using (MemoryStream stream = new MemoryStream(data))
				{
					// The hook runs only on a non-null result that implements IPrePostSerialize.
					// An exception from it is caught below and discards the object that was
					// already read.
					result = serializer.Deserialize(stream) as TType;
					(result as IPrePostSerialize)?.OnPostDeserialize(this);
				}
			}
			catch (Exception e)
			{
				result = null;

				if (this.logger != null)
				{
					this.logger.Error("Error deserializing bytes", e);
				}
			}

			return result;
		}

		public TType DeserializePath<TType>(string path) where TType : class
		{
			return this.DeserializePath<TType>(path, new List<Type>());
		}

		public TType DeserializePath<TType>(string path, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				XmlSerializer serializer = GetSerializer(typeof(TType), knownTypes);
				using (XmlReader reader = XmlReader.Create(path))
				{
					// The hook receives this serializer, after parsing has finished and while the
					// file reader is still open.
					result = serializer.Deserialize(reader) as TType;
					(result as IPrePostSerialize)?.OnPostDeserialize(this);
				}
			}
			catch (Exception e)
			{
				result = null;

				if (this.logger != null)
				{
					this.logger.Error("Error deserializing path", e);
				}
			}

			return result;
		}

		public TType DeserializeString<TType>(string data) where TType : class
		{
			return this.DeserializeString<TType>(data, new List<Type>());
		}

		public TType DeserializeString<TType>(string data, IEnumerable<Type> knownTypes) where TType : class
		{
			TType result;

			try
			{
				XmlSerializer serializer = GetSerializer(typeof(TType), knownTypes);
				using (TextReader textReader = new StringReader(data))
				{
					using (XmlReader xmlReader = XmlReader.Create(textReader))
					{
						result = serializer.Deserialize(xmlReader) as TType;
						(result as IPrePostSerialize)?.OnPostDeserialize(this);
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

		public void Serialize<TType>(TType data, string path, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class
		{
			XmlSerializer serializer;

			// Use known types if specified, otherwise don't bother with them.
			if (knownTypes != null && knownTypes.Any())
			{
				serializer = GetSerializer(typeof(TType), knownTypes);
			}
			else
			{
				serializer = new XmlSerializer(typeof(TType));
			}

			try
			{
				// XmlWriter.Create creates or overwrites the file before OnPreSerialize runs, so
				// an exception from the hook or from the serializer still leaves a file at path
				// before it is rethrown.
				using (XmlWriter writer = XmlWriter.Create(path, settings))
				{
					(data as IPrePostSerialize)?.OnPreSerialize(this);
					serializer.Serialize(writer, data);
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
		/// Serializes into bytes using settings.Encoding and decodes them with the same encoding.
		/// The UTF-8 preamble decodes to U+FEFF, and the trim strips it so the string starts at the
		/// XML declaration.
		/// </summary>
		public string Serialize<TType>(TType data, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class
		{
			XmlSerializer serializer;

			// Use known types if specified, otherwise don't bother with them.
			if (knownTypes != null && knownTypes.Any())
			{
				serializer = GetSerializer(typeof(TType), knownTypes);
			}
			else
			{
				serializer = new XmlSerializer(typeof(TType));
			}

			string result;

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (XmlWriter writer = XmlWriter.Create(stream, settings))
					{
						(data as IPrePostSerialize)?.OnPreSerialize(this);
						serializer.Serialize(writer, data);
					}

					// With null settings, reading settings.Encoding throws here, and the catch
					// turns that into string.Empty.
					result = settings.Encoding.GetString(stream.ToArray()).TrimStart('\uFEFF');
				}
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
