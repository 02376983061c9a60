/*
 * Contract for XML serialization to and from byte arrays, file paths and strings, with optional
 * extra known types and writer settings. Every generic method requires a reference type.
 * IPrePostSerialize lets a serialized object take part in the process through hooks that receive
 * the serializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ixtelin.WelmeVia
{
    public interface IXmlSerializer
    {
        TType DeserializeBytes<TType>(byte[] data) where TType : class;
        /// <summary>
        /// The knownTypes overloads name extra types the serializer must recognise, such as derived
        /// types placed in base-typed members.
        /// </summary>
        TType DeserializeBytes<TType>(byte[] data, IEnumerable<Type> knownTypes) where TType : class;
        TType DeserializePath<TType>(string path) where TType : class;
        TType DeserializePath<TType>(string path, IEnumerable<Type> knownTypes) where TType : class;
        TType DeserializeString<TType>(string data) where TType : class;
        TType DeserializeString<TType>(string data, IEnumerable<Type> knownTypes) where TType : class;
        void Serialize<TType>(TType data, string path) where TType : class;
        void Serialize<TType>(TType data, string path, IList<Type> knownTypes) where TType : class;
        void Serialize<TType>(TType data, string path, XmlWriterSettings settings) where TType : class;
        void Serialize<TType>(TType data, string path, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class;
        /// <summary>
        /// These overloads return the XML as a string rather than writing it to a path.
        /// </summary>
        string Serialize<TType>(TType data, IList<Type> knownTypes, XmlWriterSettings settings) where TType : class;
        string Serialize<TType>(TType data) where TType : class;
        string Serialize<TType>(TType data, IList<Type> knownTypes) where TType : class;
        string Serialize<TType>(TType data, XmlWriterSettings settings) where TType : class;
    }

    public interface IPrePostSerialize
    {
        /// <summary>
        /// Each hook receives the serializer, so the object can use it while being read or written.
        /// </summary>
        void OnPostDeserialize(IXmlSerializer xmlSerializer);
        void OnPreSerialize(IXmlSerializer xmlSerializer);
    }
}
