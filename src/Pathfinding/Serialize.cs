/*
 * Reads and writes objects as XML by reflection: each public instance field, then each writable
 * property, not marked XmlIgnore becomes a child element named after the member, with base-class
 * members ahead of the type's own. ReadMember and WriteMember choose how to handle a member by its
 * type, and nested objects recurse through ReadObject and WriteObject. Reading matches elements to
 * members by position, so the file's element order must equal the member order computed here.
 */
using UnityEngine;
using System.Xml;
using System.Reflection;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public static class Serialize
{
	
	/// <summary>
	/// Only fields and properties are set; any other member kind is ignored. The null index
	/// argument limits this to non-indexed properties.
	/// </summary>
	public static void SetValue(MemberInfo info, object baseClass, object value)
	{
		switch(info.MemberType) {
		case MemberTypes.Field: {
			FieldInfo fieldInfo = (FieldInfo)info;
			fieldInfo.SetValue(baseClass, value);
			break; }
		case MemberTypes.Property: {
			PropertyInfo propInfo = (PropertyInfo)info;
			propInfo.SetValue(baseClass, value, null);
			break; }
		}
	}
	
	/// <summary>
	/// The null returned for other member kinds looks the same as a member that holds null.
	/// </summary>
	public static object GetValue(MemberInfo info, object baseClass)
	{
		switch(info.MemberType) {
		case MemberTypes.Field: {
			FieldInfo fieldInfo = (FieldInfo)info;
			return fieldInfo.GetValue(baseClass);
		}
		case MemberTypes.Property: {
			PropertyInfo propInfo = (PropertyInfo)info;
			return propInfo.GetValue(baseClass, null);
		}
		}
		return null;
	}
	
	/// <summary>
	/// Looks the name up as a public field first, then as a public property; null means neither
	/// exists.
	/// </summary>
	private static Type GetMemberType(Type baseType, string member)
	{
		Type memberType = null;
		
		FieldInfo fi = baseType.GetField(member);
		if(null != fi) {
			memberType = fi.FieldType;
		} else {
			PropertyInfo pi = baseType.GetProperty(member);
			if(null != pi) {
				memberType = pi.PropertyType;				
			}
		}
		return memberType;
	}
	
	public static Type GetMemberType(MemberInfo info)
	{
		switch(info.MemberType) {
		case MemberTypes.Field: {
			FieldInfo fi = (FieldInfo)info;
			return fi.FieldType;
		}
		case MemberTypes.Property: {
			PropertyInfo pi = (PropertyInfo)info;
			return pi.PropertyType;
		}
		}
		return null;
	}
	
	/// <summary>
	/// Throws unless the reader is on the element named member and baseType has a public field or
	/// property of that name.
	/// </summary>
	public static object Read(XmlReader reader, Type baseType, string member)
	{
		if(reader.Name != member)
			throw new Exception("Invalid Node: " + reader.Name + ", expected " + member);
		
		Type memberType = GetMemberType(baseType, member);
		if(null == memberType)
			throw new Exception("Invalid Member: " + member + "(" + baseType.ToString() + ")");
		
		return ReadMember(reader, memberType, member);
	}
	
	/// <summary>
	/// A self-closing element is consumed without touching baseObject, so its members keep the
	/// values the instance was constructed with.
	/// </summary>
	public static void ReadObject(XmlReader reader, Type type, object baseObject)
	{
		reader.MoveToContent();
		if(!reader.IsEmptyElement) {
			reader.ReadStartElement();
			ReadObjectInternals(reader, type, baseObject);
			reader.ReadEndElement();
		} else {
			reader.ReadStartElement();
		}
	}
	
	/// <summary>
	/// Writes only the member elements; callers such as WriteMember and WriteList write the
	/// enclosing element.
	/// </summary>
	public static void WriteObject(XmlWriter writer, Type type, object baseObject)
	{
		WriteObjectInternals(writer, type, baseObject);
	}
	
	/// <summary>
	/// Each member consumes the next element in turn; only an empty element has its name checked,
	/// by ReadStartElement(member) in ReadMember.
	/// </summary>
	public static void ReadObjectMembers(XmlReader reader, Type type, object baseObject, MemberInfo[] members)
	{
		foreach(MemberInfo mi in members) {
			Type memberType = GetMemberType(mi);
			object value = ReadMember(reader, memberType, mi.Name);
			SetValue(mi, baseObject, value);
		}
	}
	
	public static void WriteObjectMembers(XmlWriter writer, Type type, object baseObject, MemberInfo[] members)
	{
		foreach(MemberInfo mi in members) {
			Type mType = GetMemberType(mi);
			WriteMember(writer, mType, mi.Name, GetValue(mi, baseObject));
		}
	}
	
	/// <summary>
	/// Any other type must be a value type or have a parameterless constructor, or
	/// Activator.CreateInstance throws.
	/// </summary>
	private static object CreateInstance(Type type)
	{
		// Needed to default str, since I saved empty elements as null
		object baseObject;
		if(type == typeof(string)) {
			baseObject = string.Empty;
		} else {
			baseObject = Activator.CreateInstance(type);
		}
		return baseObject;
	}
	
	/// <summary>
	/// Gives each member a new default instance in place of its constructed value.
	/// </summary>
	private static void InitObjectMembers(object baseObject, MemberInfo[] newMembers)
	{
		foreach(MemberInfo mi in newMembers) {
			Type memberType = GetMemberType(mi);
			SetValue(mi, baseObject, CreateInstance(memberType));
		}
	}
	
	public static void ReadObjectInternals(XmlReader reader, Type type, object baseObject)
	{
		var newClassMembers =
			from m in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
				.Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).Cast<MemberInfo>())
				where m.IsDefined(typeof(XmlIgnoreAttribute), false) == false
				select m;
		
		// OrderBy is stable, so fields stay ahead of properties and base-declared members come
		// first: for B : A with fields A.x and B.y the order is x, then y, as WriteObjectInternals
		// writes them. Members failing IsVersionValid are left out here and initialized below.
		MemberInfo[] sorted = newClassMembers.Where(m => IsVersionValid(m)).OrderBy(m => m.DeclaringType == type ? 1 : 0).ToArray();
		ReadObjectMembers(reader, type, baseObject, sorted);
		
		// Init old members
		MemberInfo[] newMembers = newClassMembers.Where(m => !IsVersionValid(m)).ToArray();
		InitObjectMembers(baseObject, newMembers); // initialize new members
	}
	
	/// <summary>
	/// Applies no version filter, so every selected member is written.
	/// </summary>
	public static void WriteObjectInternals(XmlWriter writer, Type type, object baseObject)
	{
		// sort by type, base members first, and then my class
		MemberInfo[] sorted = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
				.Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).Cast<MemberInfo>())
				.Where(m => m.IsDefined(typeof(XmlIgnoreAttribute), false) == false)
				.OrderBy(m => m.DeclaringType == type ? 1 : 0).ToArray();
		
		WriteObjectMembers(writer, type, baseObject, sorted);
	}
	
	/// <summary>
	/// Uses the first SaveLoadVersion found, inherited ones included; a member without one is
	/// always read. A member marked Version 3 is read when the loading version is 3 or more and
	/// initialized when it is 2.
	/// </summary>
	private static bool IsVersionValid(MemberInfo member)
	{
		object[] attributes = member.GetCustomAttributes(typeof(SaveLoadVersion), true);
		if(null != attributes && attributes.Length > 0) {
			SaveLoadVersion av = attributes[0] as SaveLoadVersion;
			return av.Version <= SaveLoadXml.CurrentLoadingVersion;
		} else
			return true;
	}
	
	/// <summary>
	/// Takes only members declared directly on type, so inherited members are neither read nor
	/// initialized here, and no base-first sorting is applied.
	/// </summary>
	public static void ReadObjectDerived(XmlReader reader, Type baseType, Type type, object baseObject)
	{
		var newClassMembers =
			from m in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Cast<MemberInfo>()
				.Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.CanWrite).Cast<MemberInfo>())
				where m.IsDefined(typeof(XmlIgnoreAttribute), false) == false
				select m;
		
		// Read valid version members, else initialize to default
		MemberInfo[] validMembers = newClassMembers.Where(m => IsVersionValid(m)).ToArray();
		ReadObjectMembers(reader, type, baseObject, validMembers);
			
		// Init old members
		MemberInfo[] oldMembers = newClassMembers.Where(m => !IsVersionValid(m)).ToArray();
		InitObjectMembers(baseObject, oldMembers); // initialize new members
	}
	
	/// <summary>
	/// Writes the same declared-only members, all of them regardless of version.
	/// </summary>
	public static void WriteObjectDerived(XmlWriter writer, Type type, object baseObject)
	{
		var newClassMembers =
			from m in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Cast<MemberInfo>()
				.Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.CanWrite).Cast<MemberInfo>())
				where m.IsDefined(typeof(XmlIgnoreAttribute), false) == false
				select m;
		
		MemberInfo[] validMembers = newClassMembers.ToArray();
		WriteObjectMembers(writer, type, baseObject, validMembers);
	}
	
	/// <summary>
	/// Starts past the list's start element and reads items until the list's end element. An item
	/// element not named after the item type is resolved with Type.GetType, which needs a
	/// namespace-qualified name, and an assembly-qualified one outside the calling assembly and
	/// mscorlib.
	/// </summary>
	private static object ReadList(XmlReader reader, Type listType)
	{
		reader.MoveToContent();
		IList list = (IList)Activator.CreateInstance(listType);
		Type itemType = listType.GetGenericArguments()[0];
		
		while(reader.NodeType != XmlNodeType.EndElement) {
			Type type = itemType;
			
			// NodeType stored in type ?
			if(reader.Name != type.Name) {
				type = Type.GetType(reader.Name);
				if(null == type) {
					// The unresolved item's whole element is skipped, so reading goes on with the
					// next item.
					Debug.LogException(new Exception("Invalid Type (Node) " + reader.Name));
					reader.Skip();
					reader.MoveToContent();
					continue;
				}
			}
			
			string typeAttr = reader.GetAttribute("d6p1:type");
			if(null != typeAttr) {
				type = Type.GetType(typeAttr);
				if(null == type) {
					Debug.LogException(new Exception("Invalid Type (Attr) " + typeAttr));
					reader.Read();
					continue;
				}
			}
			
			object value = null;
			
			// A nil item is skipped but still stored as null, keeping list positions.
			string nil = reader.GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance");
			if("true" != nil) {
				Type xmlType = type.GetInterface("IXmlSerializable");
				if(null != xmlType) {
					value = XmlReaderEx.Read(reader, type);
				} else {
					value = Activator.CreateInstance(type);
					ReadObject(reader, type, value);
				}
			} else {
				reader.Skip();
			}
			list.Add(value);
			reader.MoveToContent();
		}
		return list;
	}
	
	private static void WriteList(XmlWriter writer, IList list)
	{
		// The item type comes from the list's first generic argument. Each item element is named
		// after its runtime type, which ReadList uses to rebuild derived items; a null item falls
		// back to the item type.
		Type baseType = list.GetType().GetGenericArguments()[0];
		foreach(object value in list) {
			Type type = null == value ? baseType : value.GetType();
			
			Type xmlType = type.GetInterface("IXmlSerializable");
			if(null != xmlType) {
				XmlWriterEx.Write(writer, type, value);
			} else {
				writer.WriteStartElement(type.Name);
				WriteObject(writer, type, value);
				writer.WriteEndElement();
			}
		}
	}
 	
	/// <summary>
	/// Branch order matters: IXmlSerializable is checked first, then generic List, enum, string,
	/// primitive, and any other type is read as a nested object. An empty element yields
	/// CreateInstance's default, string.Empty for strings.
	/// </summary>
	private static object ReadMember(XmlReader reader, Type type, string member)
	{
		object value = null;
		
		reader.MoveToContent();
		if(!reader.IsEmptyElement) {
			try {
				Type xmlType = type.GetInterface("IXmlSerializable");
				if(null != xmlType) {
					value = Activator.CreateInstance(type);
					IXmlSerializable ixml = (IXmlSerializable)value;
					ixml.ReadXml(reader);
					// Any end element ReadXml leaves behind is consumed, so the reader ends past
					// the member either way.
					reader.MoveToContent();
					if(reader.NodeType == XmlNodeType.EndElement)				
						reader.ReadEndElement();
				} else if(type.IsGenericType && typeof(List<>) == type.GetGenericTypeDefinition()) {
					reader.ReadStartElement();
					value = ReadList(reader, type);
					reader.ReadEndElement();
				} else if(type.IsEnum) {
					reader.ReadStartElement();
					string str = reader.ReadContentAsString();
					// Accepts flags written with ", " or with spaces: "A, B" becomes "A,, B" and
					// then "A, B", and "A B" becomes "A, B".
					str = str.Replace(" ", ", ");
					str = str.Replace(",,", ",");
					value = Enum.Parse(type, str);
					reader.ReadEndElement();
				} else if(type == typeof(string)) {
					if(reader.IsEmptyElement) {
						value = string.Empty;
					} else {
						reader.ReadStartElement();
						value = reader.ReadContentAs(type, null);
						reader.ReadEndElement();
					}
				} else if(type.IsPrimitive) {
					reader.ReadStartElement();
					// ReadContentAs converts by XML rules, so a bool must read "true", "false",
					// "1" or "0".
					value = reader.ReadContentAs(type, null);
					reader.ReadEndElement();
				} else {
					// ReadObject consumes this member's element itself.
					value = Activator.CreateInstance(type);
					ReadObject(reader, type, value);
				}
			} catch(System.Exception e) {
				throw e;
			}
		} else {
			reader.ReadStartElement(member);
			
			// init memeber with null string/object
			value = CreateInstance(type);
		}
		return value;
	}

	private static void WriteMember(XmlWriter writer, Type type, string member, object value)
	{
		writer.WriteStartElement(member);
		try {
			Type xmlType = type.GetInterface("IXmlSerializable");
			if(null != xmlType) {
				IXmlSerializable ixml = (IXmlSerializable)value;
				ixml.WriteXml(writer);
			} else if(type.IsGenericType && typeof(List<>) == type.GetGenericTypeDefinition()) {
				WriteList(writer, (IList)value);
			} else if(type == typeof(bool)) {
				// bool is handled before the primitive case because bool.ToString gives "True",
				// which XML boolean parsing rejects.
				writer.WriteString((bool)value ? "true" : "false");
			} else if(type.IsEnum) {
				writer.WriteString(value.ToString());
			} else if(type.IsPrimitive || type == typeof(string)) {
				// A null string is written with no text and reads back as string.Empty.
				writer.WriteString(null == value ? string.Empty : value.ToString());
			} else {
				// No type information is written, so a derived instance reloads as the declared
				// member type.
				WriteObject(writer, type, value);
			}
		} catch(System.Exception e) {
			throw e;
		}
		writer.WriteEndElement();
	}
}
