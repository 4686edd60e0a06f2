using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Studio
{
	/// <summary>
	/// イメージリソース（ファイルのバイト列とイメージ）
	/// </summary>
	public class ResImage
	{
		public byte[] rawdata;				// 画像ファイルのデータ
		public Image image;					// 画像

		public ResImage(byte[] data)
		{
			rawdata = data;
			// 32ビットARGBにコピーする（Monoのlibgdiplusは全面を覆う不透明な画像を描けない）
			using (Image decoded = Image.FromStream(new MemoryStream(data)))
				image = new Bitmap(decoded);
		}

		/// <summary>
		/// Reads from the stream's current position to its end.
		/// </summary>
		public ResImage(Stream s) : this(ReadAll(s))
		{
		}

		static byte[] ReadAll(Stream s)
		{
			MemoryStream ms = new MemoryStream();
			s.CopyTo(ms);
			return ms.ToArray();
		}

		public override string ToString()
		{
			return image.Width + " x " + image.Height;
		}
	}

	/// <summary>
	/// 画像ファイルを選んでリソースに登録し、そのハッシュコードを返すエディタ
	/// </summary>
	public class FilteredImageEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// 画像ファイルを選ぶ（キャンセルなら null）
		/// </summary>
		protected static ResImage OpenImage()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Image Files(*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";
			if (dlg.ShowDialog() != DialogResult.OK)
				return null;
			return new ResImage(File.ReadAllBytes(dlg.FileName));
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			ResImage ri = OpenImage();
			if (ri == null)
				return value;
			// Only the first 4 MD5 bytes form the key, so two different images can share it and
			// the later one replaces the earlier. The key is returned as lowercase hex, so 255
			// gives "ff".
			int hash = BitConverter.ToInt32(MD5.Create().ComputeHash(ri.rawdata), 0);
			PartsBase.resource[hash] = ri;
			return hash.ToString("x");
		}
	}

	/// <summary>
	/// サムネイル画像を選ぶエディタ
	/// </summary>
	public class FilteredThumbEditor : FilteredImageEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Returns the ResImage itself and registers nothing in the resource table, unlike the
			// base editor.
			return OpenImage() ?? value;
		}
	}

	/// <summary>
	/// ファイル関係の共通情報
	/// </summary>
	public static class FileUtility
	{
		// 最後に保存・読み込みしたファイルのパス
		public static string LastSavePath;
	}
}
