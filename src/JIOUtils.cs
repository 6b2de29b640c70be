using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class JIOUtils
{
	public static void ReadUntilEndElement(XmlTextReader reader, string elementName) { throw new NotImplementedException(); }
	public static Vector3 ReadVector3(BinaryReader reader) { throw new NotImplementedException(); }
	public static Quaternion ReadQuaternion(BinaryReader reader) { throw new NotImplementedException(); }
	public static float[] ReadFA(BinaryReader reader, int length) { throw new NotImplementedException(); }
	public static void WriteVector3(BinaryWriter writer, Vector3 v) { throw new NotImplementedException(); }
	public static void WriteQuaternion(BinaryWriter writer, Quaternion q) { throw new NotImplementedException(); }
	public static void WriteFA(BinaryWriter writer, float[] a) { throw new NotImplementedException(); }
}
