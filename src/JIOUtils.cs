using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reading and writing helpers for the xml and binary files.
/// </summary>
public static class JIOUtils
{
	/// <summary>
	/// Moves the reader from the start of the element to its end element; an empty element is its
	/// own end, so the reader stays.
	/// </summary>
	public static void ReadUntilEndElement(XmlTextReader reader, string elementName)
	{
		if (reader.IsEmptyElement)
		{
			return;
		}
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == elementName)
			{
				return;
			}
		}
	}

	public static Vector3 ReadVector3(BinaryReader reader)
	{
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		float z = reader.ReadSingle();
		return new Vector3(x, y, z);
	}

	public static void WriteVector3(BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}

	public static Quaternion ReadQuaternion(BinaryReader reader)
	{
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		float z = reader.ReadSingle();
		float w = reader.ReadSingle();
		return new Quaternion(x, y, z, w);
	}

	public static void WriteQuaternion(BinaryWriter writer, Quaternion q)
	{
		writer.Write(q.x);
		writer.Write(q.y);
		writer.Write(q.z);
		writer.Write(q.w);
	}

	/// <summary>
	/// Reads length floats. The length itself is not in the data.
	/// </summary>
	public static float[] ReadFA(BinaryReader reader, int length)
	{
		float[] a = new float[length];
		for (int i = 0; i < length; i++)
		{
			a[i] = reader.ReadSingle();
		}
		return a;
	}

	/// <summary>
	/// Writes the floats without their count.
	/// </summary>
	public static void WriteFA(BinaryWriter writer, float[] a)
	{
		foreach (float f in a)
		{
			writer.Write(f);
		}
	}
}
