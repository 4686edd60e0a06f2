using System;
using System.IO;
using System.Drawing;

namespace Studio
{
	/// <summary>
	/// パーツのレコードを書き込む（種類1バイト、データサイズ4バイト、データ）
	/// </summary>
	public class PartsDataWriter : BinaryWriter
	{
		long sizepos;						// データサイズを書く位置

		public PartsDataWriter(Stream s, PartsType type) : base(s)
		{
			Write((byte)type);
			sizepos = s.Position;
			// Placeholder size. WriteDataSize overwrites it, so it must run after the record's
			// last field.
			Write(0);
		}

		/// <summary>
		/// 色の書き込み（ARGB）
		/// </summary>
		public void Write(Color c)
		{
			Write(c.ToArgb());
		}

		/// <summary>
		/// ヘッダ以降に書かれたデータのサイズを書き込む
		/// </summary>
		public void WriteDataSize()
		{
			long end = OutStream.Position;
			OutStream.Position = sizepos;
			// The size excludes the 4-byte size field itself: sizepos 1 and end 21 give 16.
			Write((int)(end - sizepos - 4));
			OutStream.Position = end;
		}
	}

	/// <summary>
	/// パーツのレコードを読み込む（種類の1バイトは呼び出し側が読み済み）
	/// </summary>
	public class PartsDataReader : BinaryReader
	{
		long datapos;						// データの先頭位置
		int datasize;						// データサイズ

		public PartsDataReader(Stream s) : base(s)
		{
			datasize = ReadInt32();
			datapos = s.Position;
		}

		/// <summary>
		/// 色の読み込み
		/// </summary>
		public Color ReadColor()
		{
			return Color.FromArgb(ReadInt32());
		}

		/// <summary>
		/// レコードの終わりに移動する
		/// </summary>
		public void Skip()
		{
			// Jumps past any fields that this record's Import did not read.
			BaseStream.Position = datapos + datasize;
		}
	}
}
