using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Studio
{
	/// <summary>
	/// フォーム、ページ、パーツの基底クラス
	/// </summary>
	public class PartsBase
	{
		protected PartsType type;				// パーツの種類

		// イメージリソース（ハッシュコードで引く）
		protected internal static Dictionary<int, ResImage> resource = new Dictionary<int, ResImage>();

		// パーツアイコンのキャッシュ
		static Dictionary<PartsType, Image> icons = new Dictionary<PartsType, Image>();

		/// <summary>
		/// パーツの種類
		/// </summary>
		[Browsable(false)]
		public PartsType Type { get { return type; } }

		/// <summary>
		/// 描画
		/// </summary>
		public virtual void DrawArea(Graphics g, bool border)
		{
		}

		/// <summary>
		/// データのエクスポート
		/// </summary>
		public virtual void Export(Stream s)
		{
		}

		/// <summary>
		/// データのインポート
		/// </summary>
		public virtual void Import(Stream s, byte[] ver)
		{
		}

		/// <summary>
		/// イメージリソースのハッシュコードを集める
		/// </summary>
		public virtual void AddImageHashes(HashSet<int> h)
		{
		}

		/// <summary>
		/// ハッシュコードからイメージを取得する（ない場合は null）
		/// </summary>
		public static Image GetResImage(int hash)
		{
			ResImage ri;
			if (resource.TryGetValue(hash, out ri))
				return ri.image;
			return null;
		}

		/// <summary>
		/// パーツの種類のアイコンを取得する
		/// </summary>
		public static Image GetPartsIcon(PartsType t)
		{
			Image img;
			if (!icons.TryGetValue(t, out img))
			{
				// The resource name is built from the enum name, so PartsType.Pointer looks for
				// Studio.icons.Pointer.png. A missing resource is cached as null, so the lookup is
				// not repeated for that type.
				Stream s = typeof(PartsBase).Assembly.GetManifestResourceStream("Studio.icons." + t + ".png");
				img = s == null ? null : Image.FromStream(s);
				icons[t] = img;
			}
			return img;
		}

		/// <summary>
		/// プロパティに表示している16進数の文字列を数値に戻す
		/// </summary>
		public static int StringToInt32(string s)
		{
			if (String.IsNullOrEmpty(s))
				return 0;
			// The text is read as base 16, so "FF" gives 255. Text that is not hexadecimal throws
			// instead of returning 0.
			return Convert.ToInt32(s.Trim(), 16);
		}

		/// <summary>
		/// バージョンが指定以上かどうか
		/// </summary>
		public static bool IsUpperVersion(byte[] ver, int major, int minor)
		{
			// ver must hold at least two bytes, major then minor. For example, ver 1.5 passes for
			// 1.3 and for 0.9, but fails for 2.0.
			return ver[0] > major || (ver[0] == major && ver[1] >= minor);
		}
	}
}
