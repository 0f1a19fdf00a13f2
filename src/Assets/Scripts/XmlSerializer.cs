/*
 * Wraps XmlSerializer with a per-type serializer cache for fragment reads and writes, plus
 * whole-document serialize and deserialize for save files.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

public class XMLSerializer 
{
	/// <summary>
	/// One serializer per type, built on first request.
	/// </summary>
	private static Dictionary<Type, XmlSerializer> s_serializerCache = new Dictionary<Type, XmlSerializer>();

	public static XmlSerializer GetSerializer<T>()
	{
		var t = typeof(T);

		return GetSerializer(t);
	}

	public static XmlSerializer GetSerializer(Type t)
	{
		XmlSerializer s;
		// If construction throws InvalidOperationException, the error is logged, nothing is cached
		// and null is returned, so a later call tries again.
		if (!s_serializerCache.TryGetValue(t, out s))
		{
			try
			{
				s = new XmlSerializer(t);
				s_serializerCache.Add(t, s);
			}
			catch (InvalidOperationException e)
			{
				Debug.LogException(e);
			}
		}

		return s;
	}

	public static void SerializeObject(Stream writer, object obj)
	{
		try
		{
			XmlSerializer xmlizedString = new XmlSerializer(obj.GetType());
			// UTF-8 without a byte order mark, indented with three spaces.
			XmlTextWriter w = new XmlTextWriter(writer, new UTF8Encoding(false));
			w.Formatting = Formatting.Indented;
			w.IndentChar = ' ';
			w.Indentation = 3;
			// (Mono's XmlWriter.Settings made a fresh XmlWriterSettings that XmlTextWriter never read; .NET's is null)
			XmlSerializerNamespaces namespaces = new  XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);  
			xmlizedString.Serialize(w, obj, namespaces);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			// Rethrows after logging, so SaveGameFile's handler sees the failure before it opens
			// the file.
			throw;
		}
	}

	public static T DeserializeObject<T>(string xml)
	{		
		try 
		{ 	
            byte[] bytes = System.Text.Encoding.Default.GetBytes(xml);
			XmlSerializer xs = new XmlSerializer(typeof(T));
			MemoryStream r = new MemoryStream(bytes);
			XmlReaderSettings settings = new XmlReaderSettings();
			// With DTDs prohibited and no resolver, the document cannot pull in external entities.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			XmlReader reader = XmlReader.Create(r, settings);
			
			return (T)xs.Deserialize(reader);
		}
		catch (Exception e) 
		{
			Debug.LogException(e);
			// Failures are logged and yield default(T), which is null for reference types such as
			// SaveData.
			return default(T);
		}
	}
}
