// Stands in for the Unity engine: Texture2D, an image that keeps the bytes it is loaded from (nothing is decoded).
using System;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		private int m_width, m_height;
		private byte[] m_data;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width;
			m_height = height;
			this.format = format;
			name = string.Empty;
		}

		public override int width { get { return m_width; } }
		public override int height { get { return m_height; } }
		internal TextureFormat format { get; private set; }

		/// <summary>Copies nothing: a render texture here holds no pixels, so the texture stays as it is.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		public void Apply() { }

		/// <summary>
		/// Keeps the bytes, which EncodeToPNG gives back, and returns true. For a PNG the size becomes
		/// the image's (read from its header); otherwise it stays as it was.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			m_data = data == null ? new byte[0] : (byte[])data.Clone();
			if (m_data.Length >= 24 && m_data[0] == 0x89 && m_data[1] == (byte)'P' && m_data[2] == (byte)'N' && m_data[3] == (byte)'G'
				&& m_data[12] == (byte)'I' && m_data[13] == (byte)'H' && m_data[14] == (byte)'D' && m_data[15] == (byte)'R')
			{
				int w = (m_data[16] << 24) | (m_data[17] << 16) | (m_data[18] << 8) | m_data[19];
				int h = (m_data[20] << 24) | (m_data[21] << 16) | (m_data[22] << 8) | m_data[23];
				if (w > 0 && h > 0)
				{
					m_width = w;
					m_height = h;
				}
			}
			return true;
		}

		/// <summary>The bytes given to LoadImage, or an empty array when it was never loaded.</summary>
		public byte[] EncodeToPNG()
		{
			return m_data == null ? new byte[0] : (byte[])m_data.Clone();
		}
	}
}
