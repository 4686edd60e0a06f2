using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Studio
{
	/// <summary>
	/// フォーム上に置くパーツの基底クラス
	/// </summary>
	public class PartsOnForm : PartsBase
	{
		/// <summary>
		/// Handles are centred on their point: 6 / 2 = 3, so a handle at x covers x-3 to x+2.
		/// </summary>
		const int NAVISIZE = 6;				// サイズ変更ハンドルの大きさ

		internal Rectangle partsrect;		// パーツの領域
		bool selected;						// 選択状態
		protected bool drawicon = true;		// 種類のアイコンを描くかどうか

		/// <summary>
		/// 選択状態
		/// </summary>
		[Browsable(false)]
		public bool Selected { get { return selected; } set { selected = value; } }

		/// <summary>
		/// パーツの領域
		/// </summary>
		[Category("Layout")]
		public Rectangle Rectangle { get { return partsrect; } }

		/// <summary>
		/// 種類に応じたパーツを作成する
		/// </summary>
		public static PartsOnForm CreateParts(PartsType t)
		{
			switch (t)
			{
			case PartsType.Button:		return new ButtonParts();
			case PartsType.Stick:		return new StickParts();
			case PartsType.Keyboard:	return new KeyboardParts();
			case PartsType.TouchPad:	return new TouchpadParts();
			case PartsType.Screen:		return new ScreenParts();
			case PartsType.GroupPanel:	return new GroupPanelParts();
			case PartsType.FloatPanel:	return new FloatPanelParts();
			}
			// PartsType.Form and any unlisted value end here, so a record with such a type byte
			// aborts Deserialize.
			throw new InvalidDataException("Unknown parts type: " + (int)t);
		}

		/// <summary>
		/// サイズ変更ハンドルの領域（0-3: 左上、右上、左下、右下の角、4-7: 上、左、右、下の辺）
		/// </summary>
		public static Rectangle GetNaviRect(int index, Rectangle rect)
		{
			// index must be 0 to 7, or the arrays throw IndexOutOfRangeException.
			int cx = rect.Left + rect.Width / 2;
			int cy = rect.Top + rect.Height / 2;
			int[] xs = { rect.Left, rect.Right, rect.Left, rect.Right, cx, rect.Left, rect.Right, cx };
			int[] ys = { rect.Top, rect.Top, rect.Bottom, rect.Bottom, rect.Top, cy, cy, rect.Bottom };
			// Example: rect (10, 20, 100, 50) with index 7 gives cx 60 and bottom 70, so the
			// handle is (57, 67, 6, 6).
			return new Rectangle(xs[index] - NAVISIZE / 2, ys[index] - NAVISIZE / 2, NAVISIZE, NAVISIZE);
		}

		/// <summary>
		/// 指定位置でのパーツの状態（選択中ならハンドルを先に調べる）
		/// </summary>
		public PartsStatus GetPartsState(Point pt)
		{
			PartsStatus ps = new PartsStatus();
			ps.parts = this;
			// Handles are tested first because they stick out past the edges.
			if (selected)
			{
				for (int i = 0; i < 8; i++)
				{
					if (GetNaviRect(i, partsrect).Contains(pt))
					{
						ps.type = PartsStateType.PartsSize;
						ps.index = i;
						return ps;
					}
				}
			}
			if (partsrect.Contains(pt))
				ps.type = PartsStateType.Parts;
			else
				ps.parts = null;
			return ps;
		}

		/// <summary>
		/// パーツ描画（枠、アイコン、選択ハンドル）
		/// </summary>
		public override void DrawArea(Graphics g, bool border)
		{
			if (border)
			{
				using (Pen pen = new Pen(SystemColors.ActiveBorder))
				{
					pen.DashStyle = DashStyle.Dot;
					g.DrawRectangle(pen, partsrect);
				}
			}

			Image img = drawicon ? GetPartsIcon(type) : null;
			if (img != null)
			{
				// 領域に収まるように縮小して中央に描く
				int size = Math.Min(Math.Min(partsrect.Width, partsrect.Height), img.Width);
				Rectangle dest = new Rectangle(partsrect.X + (partsrect.Width - size) / 2, partsrect.Y + (partsrect.Height - size) / 2, size, size);
				g.DrawImage(img, dest, new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
			}

			if (selected)
			{
				for (int i = 0; i < 8; i++)
				{
					Rectangle r = GetNaviRect(i, partsrect);
					g.FillRectangle(Brushes.White, r);
					g.DrawRectangle(Pens.Black, r);
				}
			}
		}

		/// <summary>
		/// 全パーツ共通の情報を書き込む
		/// </summary>
		protected void ExportBase(PartsDataWriter w)
		{
			// The field order must match ImportBase.
			w.Write(partsrect.X);
			w.Write(partsrect.Y);
			w.Write(partsrect.Width);
			w.Write(partsrect.Height);
		}

		/// <summary>
		/// 全パーツ共通の情報を読み込む
		/// </summary>
		protected void ImportBase(PartsDataReader r, byte[] ver)
		{
			// C# evaluates arguments left to right, so the reads fill X, Y, Width and Height in
			// written order.
			partsrect = new Rectangle(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
		}

		/// <summary>
		/// 固有の情報を持たないパーツのエクスポート
		/// </summary>
		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);
			ExportBase(w);
			w.WriteDataSize();
		}

		/// <summary>
		/// 固有の情報を持たないパーツのインポート
		/// </summary>
		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);
			ImportBase(r, ver);
			r.Skip();
		}
	}
}
