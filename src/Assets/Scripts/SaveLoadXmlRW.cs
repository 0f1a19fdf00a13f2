/*
 * Extension methods that write and read objects as XML fragments through XMLSerializer's cached
 * serializers, letting CustomSaveData nest typed data inside its own element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public static class XmlWriterEx
{
	public static void Write(this XmlWriter writer, Type type, object obj) 
	{ 
		try
		{
			// Mapping the empty prefix to the empty namespace keeps the serializer from adding
			// xmlns attributes to each fragment. Errors are logged and swallowed.
			XmlSerializerNamespaces namespaces = new  XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);

			XMLSerializer.GetSerializer(type).Serialize(writer, obj, namespaces);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		} 
	}

	public static void Write<T>(this XmlWriter writer, T obj)
	{
		try
		{
			XmlSerializerNamespaces namespaces = new  XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);

			XMLSerializer.GetSerializer<T>().Serialize(writer, obj, namespaces);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		} 
	}
	
	/// <summary>
	/// Writes a simple element whose text is obj.ToString(); obj must not be null.
	/// </summary>
	public static void Write<T>(this XmlWriter writer, string name, T obj)
	{
		writer.WriteElementString(name, obj.ToString());
	}
}

public static class XmlReaderEx
{
	/// <summary>
	/// Deserializes the element at the reader's position; unlike Write, this lets exceptions
	/// propagate.
	/// </summary>
	public static T Read<T>(this XmlReader reader)
	{
		return (T)XMLSerializer.GetSerializer<T>().Deserialize(reader);
	}

	public static object Read(this XmlReader reader, Type type)
	{
		return XMLSerializer.GetSerializer(type).Deserialize(reader);
	}
}
