/*
 * Wraps DataContractSerializer to read objects from bytes, a file path or an XML string, and to
 * write them to a file or a string. Each overload without known types or writer settings forwards
 * to the fullest overload, passing an empty list and a tab-indented, UTF-8, CRLF
 * XmlWriterSettings. Failures are logged when a logger is present. Reads turn failures into null
 * and string writes turn them into string.Empty, while file writes rethrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using log4net;

namespace Ixtelin.WelmeVia;

public class DataContractXmlSerializer : IXmlSerializer
{
    /// <summary>
    /// May be null; every method checks it before logging, so the serializer also works without a
    /// logger.
    /// </summary>
    private readonly ILog logger;

    public DataContractXmlSerializer(ILog logger)
    {
        this.logger = logger;
    }

    public TType DeserializeBytes<TType>(byte[] data) where TType : class
    {
        return DeserializeBytes<TType>(data, new List<Type>());
    }

    /// <summary>
    /// Builds a new serializer on each call for TType plus the given known types, which must list
    /// any derived types that appear in the data. Any exception, and any root object that is not a
    /// TType, both yield null.
    /// </summary>
    public TType DeserializeBytes<TType>(byte[] data, IEnumerable<Type> knownTypes) where TType : class
    {
        try
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);

            using (MemoryStream stream = new MemoryStream(data))
            {
                return serializer.ReadObject(stream) as TType;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Error("Error deserializing bytes", ex);
            }

            return null;
        }
    }

    public TType DeserializePath<TType>(string path) where TType : class
    {
        return DeserializePath<TType>(path, new List<Type>());
    }

    public TType DeserializePath<TType>(string path, IEnumerable<Type> knownTypes) where TType : class
    {
        try
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);

            // XmlReader.Create opens the file itself, so a missing or locked file throws inside
            // the try and also ends as a logged null.
            using (XmlReader xmlReader = XmlReader.Create(path))
            {
                return serializer.ReadObject(xmlReader) as TType;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Error("Error deserializing path", ex);
            }

            return null;
        }
    }

    public TType DeserializeString<TType>(string data) where TType : class
    {
        return DeserializeString<TType>(data, new List<Type>());
    }

    public TType DeserializeString<TType>(string data, IEnumerable<Type> knownTypes) where TType : class
    {
        try
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TType), knownTypes);

            // Both readers are disposed in reverse order when the read finishes or throws.
            using (TextReader stringReader = new StringReader(data))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
            {
                return serializer.ReadObject(xmlReader) as TType;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Error("Error deserializing string", ex);
            }

            return null;
        }
    }

    /// <summary>
    /// Default layout uses tab indentation, CRLF line breaks and UTF-8 for the file.
    /// </summary>
    public void Serialize<TType>(TType data, string path) where TType: class
    {
        XmlWriterSettings settings = new XmlWriterSettings
                                     {
                                         IndentChars = "\t",
                                         Encoding = Encoding.UTF8,
                                         Indent = true,
                                         NewLineChars = "\r\n",
                                     };

        Serialize<TType>(data, path, new List<Type>(), settings);
    }

    public void Serialize<TType>(TType data, string path, IList<Type> knownTypes) where TType: class
    {
        XmlWriterSettings settings = new XmlWriterSettings
                                     {
                                         IndentChars = "\t",
                                         Encoding = Encoding.UTF8,
                                         Indent = true,
                                         NewLineChars = "\r\n",
                                     };

        Serialize<TType>(data, path, knownTypes, settings);
    }

    public void Serialize<TType>(TType data, string path, XmlWriterSettings settings) where TType : class
    {
        Serialize<TType>(data, path, new List<Type>(), settings);
    }

    /// <summary>
    /// The serializer is built before the try, so an exception from its construction reaches the
    /// caller without being logged.
    /// </summary>
    public void Serialize<TType>(TType data, string path, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class
    {
        DataContractSerializer serializer;

        // A null or empty known-types list selects the constructor without known types.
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
            // XmlWriter.Create with a path creates or overwrites the file, and disposing the
            // writer flushes and closes it even when WriteObject throws.
            using (XmlWriter xmlWriter = XmlWriter.Create(path, settings))
            {
                serializer.WriteObject(xmlWriter, data);
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Error("Error serializing", ex);
            }

            // Rethrows after logging, unlike the string overloads, so a failed file write always
            // surfaces to the caller.
            throw;
        }
    }

    /// <summary>
    /// Returns string.Empty on any write failure, so an empty result marks an error rather than an
    /// empty object.
    /// </summary>
    public string Serialize<TType>(TType data, IList<Type> knownTypes, XmlWriterSettings settings) where TType: class
    {
        DataContractSerializer serializer;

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
            // Because the XmlWriter targets a TextWriter, its encoding comes from the
            // StringWriter, and settings.Encoding has no effect on this output.
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.WriteObject(xmlWriter, data);
                }

                // Read only after the inner using has disposed the XmlWriter, which flushes its
                // buffered output; reading earlier could return a truncated string.
                return stringWriter.ToString();
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.Error("Error serializing", ex);
            }

            return string.Empty;
        }
    }

    public string Serialize<TType>(TType data) where TType : class
    {
        XmlWriterSettings settings = new XmlWriterSettings
                                     {
                                         IndentChars = "\t",
                                         Encoding = Encoding.UTF8,
                                         Indent = true,
                                         NewLineChars = "\r\n",
                                     };

        return Serialize<TType>(data, new List<Type>(), settings);
    }

    public string Serialize<TType>(TType data, IList<Type> knownTypes) where TType: class
    {
        XmlWriterSettings settings = new XmlWriterSettings
                                     {
                                         IndentChars = "\t",
                                         Encoding = Encoding.UTF8,
                                         Indent = true,
                                         NewLineChars = "\r\n",
                                     };

        return Serialize<TType>(data, knownTypes, settings);
    }

    public string Serialize<TType>(TType data, XmlWriterSettings settings) where TType : class
    {
        return Serialize<TType>(data, new List<Type>(), settings);
    }
}
