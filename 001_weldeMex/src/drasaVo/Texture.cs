/*
 * Wraps a System.Drawing bitmap together with its image format, taken from a file extension such
 * as ".PNG". The format selects the encoder used for serialization, comparison and cloning. Write
 * stores the format, the encoded image as base64 and an id taken from Draft's counter. Read
 * restores the same three values in the same order.
 */
using System;

namespace weldeMex.drasaVo
{
	public class Texture: IDisposable, System.ICloneable
	{
		public System.Drawing.Bitmap Bitmap { get; set; }
		public string Format { get; set; }
		public object Tag { get; set; }
		internal ulong internalID { get; set; }

		public Texture() {}

		public Texture(string fileName)
		{
			Bitmap = new System.Drawing.Bitmap(fileName);
			// For "photo.png" the format is ".PNG", with the leading dot that GetFormat expects.
			Format = System.IO.Path.GetExtension(fileName).ToUpper();
		}

		public object Clone()
		{
			// The bitmap is copied by encoding and decoding it again. Tag and internalID are not
			// copied.
			return new Texture { Format = Format, Bitmap = CloneBitmap() };
		}

		public void Dispose()
		{
			if(Bitmap != null) Bitmap.Dispose();
		}

		public void Write(System.IO.BinaryWriter writer)
		{
			writer.Write(Format);
			writer.Write(Convert.ToBase64String(GetBitmapBytes()));
			// The first Write takes the next value of Draft._internalID. Later writes of the same
			// texture reuse that id.
			if(internalID == 0) internalID = Draft._internalID++;
			writer.Write(internalID);
		}

		public void Read(System.IO.BinaryReader reader)
		{
			// Read must consume the values in the exact order Write produced them: string, base64
			// string, UInt64.
			Format = reader.ReadString();
			var ms = new System.IO.MemoryStream(Convert.FromBase64String(reader.ReadString()));
			Bitmap = new System.Drawing.Bitmap(ms);
			internalID = reader.ReadUInt64();
		}

		/// <summary>
		/// Compares the encoded bytes, so the two textures count as equal only if their formats
		/// match and the images encode to identical bytes.
		/// </summary>
		public bool IsEqual(Texture texture)
		{
			if(Format == texture.Format)
			{
				byte[] bytes1 = GetBitmapBytes();
				byte[] bytes2 = texture.GetBitmapBytes();
				if(bytes1.Length == bytes2.Length)
				{
					for(int i = 0; i < bytes1.Length; i++)
					{
						if(bytes1[i] != bytes2[i]) return false;
					}
					return true;
				}
			}
			return false;
		}

		public static System.Drawing.Imaging.ImageFormat GetFormat(string format)
		{
			// Any extension not listed here falls back to Bmp.
			switch(format.ToUpper())
			{
				case ".BMP"	: return System.Drawing.Imaging.ImageFormat.Bmp;
				case ".GIF"	: return System.Drawing.Imaging.ImageFormat.Gif;
				case ".JPEG": return System.Drawing.Imaging.ImageFormat.Jpeg;
				case ".PNG"	: return System.Drawing.Imaging.ImageFormat.Png;
				case ".TIFF": return System.Drawing.Imaging.ImageFormat.Tiff;
				case ".EMF"	: return System.Drawing.Imaging.ImageFormat.Emf;
				case ".WMF"	: return System.Drawing.Imaging.ImageFormat.Wmf;
				case ".ICO"	: return System.Drawing.Imaging.ImageFormat.Icon;
			}
			return System.Drawing.Imaging.ImageFormat.Bmp;
		}

		private byte[] GetBitmapBytes()
		{
			using(var ms = new System.IO.MemoryStream())
			{
				Bitmap.Save(ms, GetFormat(Format));
				return ms.ToArray();
			}
		}

		private System.Drawing.Bitmap CloneBitmap()
		{
			// Bitmap needs its source stream kept open, so the stream is left open for the
			// lifetime of the decoded bitmap.
			var ms = new System.IO.MemoryStream(GetBitmapBytes());
			return new System.Drawing.Bitmap(ms);
		}
	}
}
