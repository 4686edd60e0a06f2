/*
 * Holds the skin-wide settings of the form being edited: display name, author, description,
 * thumbnail, background image and colour, scaling, and the hardware placement and tilt motions.
 * Save writes a skin file that starts with a "WCS" marker, then the format version, the
 * length-prefixed texts, the thumbnail, every image resource the form and its parts refer to, the
 * form's own record from Export, and finally the parts list. Load reads the same layout back in
 * the same order, using Import for the form record. Image bytes live in the shared resource
 * dictionary keyed by hash, and the form and its parts name them only by that hash.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;

namespace Studio
{
	/// <summary>
	/// フォームを制御するクラス
	/// </summary>
	public class FormParts : PartsBase
	{
		/// <summary>
		/// Receives the background colour and the client size that follows the background image, so
		/// it must be set before either property is assigned.
		/// </summary>
		Control targetctrl;					// 操作対象のコントロール
		PartsList partslist;				// フォームのコントロール一覧

		/// <summary>
		/// フォーム上のコントロールのリストを取得する
		/// </summary>
		[Browsable(false)]
		public PartsList PartsList { get { return partslist; } set { partslist = value; } }

		// 表示関係の設定値
		ResImage thumb;							// フォームのサムネイル
		string name = "MySkin";					// フォームの表示名
		string author = "Your name";			// フォームを作成したユーザー名
		string desc = "About this skin";		// フォームの解説
		Size size = new Size(640, 480);			// フォームのサイズ
		Color bgcolor = Color.Black;			// 背景画像がない場合の背景色
		ScaleType scale = ScaleType.FitInside;	// 背景画像の拡大縮小タイプ
		/// <summary>
		/// Key into the resource dictionary; 0 stands for "no background", which the
		/// BackgroundImage setter falls back to when the lookup fails.
		/// </summary>
		int imghash;							// 背景画像

		/// <summary>
		/// フォームの表示名
		/// </summary>
		[Category("Display")]
		[DisplayName("Name")]
		public string Name { get { return name; } set { name = value; } }

		/// <summary>
		/// フォームを作成したユーザー名
		/// </summary>
		[Category("Display")]
		[DisplayName("Author")]
		public string Author { get { return author; } set { author = value; } }

		/// <summary>
		/// フォームの解説
		/// </summary>
		[Category("Display")]
		[DisplayName("Description")]
		public string Description { get { return desc; } set { desc = value; } }

		/// <summary>
		/// フォームのサムネイル
		/// </summary>
		[Editor(typeof(FilteredThumbEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Display")]
		[DisplayName("Thumbnail")]
		public ResImage Thumbnail { get { return thumb; } set { thumb = value; } }

		/// <summary>
		/// フォームの背景となる画像
		/// </summary>
		[Editor(typeof(FilteredImageEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Display")]
		[DisplayName("Background Image")]
		public string BackgroundImage
		{
			// Exposed to the property grid as lowercase hex, e.g. 255 becomes "ff" and an empty
			// background shows as "0".
			get { return imghash.ToString("x"); }
			set
			{
				imghash = PartsBase.StringToInt32(value);
				// When the image is found, the form adopts its pixel size and resizes the edited
				// control to match, so the form always has the image's dimensions.
				var im = PartsBase.GetResImage( imghash);
				if (im != null) {
					size = im.Size;
					targetctrl.ClientSize = size;
				}
				else
					imghash = 0;
			}
		}

		/// <summary>
		/// フォームのサイズ
		/// </summary>
		[ReadOnly(true)]
		[Category("Display")]
		public Size Size { get { return size; } }

		/// <summary>
		/// フォームの背景色;
		/// </summary>
		[Category("Display")]
		[DisplayName("Background Color")]
		public Color BackgroundColor { get { return bgcolor; } set { bgcolor = value; targetctrl.BackColor = value; } }

		/// <summary>
		/// 背景画像の拡大縮小
		/// </summary>
		[Category("Display")]
		[DisplayName("Scaling")]
		public ScaleType ScaleType { get { return scale; } set { scale = value; } }

		// ハードウェア環境向けの設定値

		Orientation placement;			// フォームの表示に関する設定値
		TiltMotionType lrmotion;		// 左右ティルト軸を基準に傾く動き
		TiltMotionType fbmotion;		// 前後ティルト軸を基準に傾く動き

		/// <summary>
		/// フォームの表示に関する設定値
		/// </summary>
		[Category("Hardware")]
		[DisplayName("Placement")]
		public Orientation Placement { get { return placement; } set { placement = value; } }

		/// <summary>
		/// 左右ティルト軸を基準に傾く動き
		/// </summary>
		[Category("Hardware")]
		[DisplayName("Left-Right Motion")]
		public TiltMotionType LeftRightMotion { get { return lrmotion; } set { lrmotion = value; } }

		/// <summary>
		/// 前後ティルト軸を基準に傾く動き
		/// </summary>
		[Category("Hardware")]
		[DisplayName("Front-Behind Motion")]
		public TiltMotionType FrontBehindMotion { get { return fbmotion; } set { fbmotion = value; } }

		/// <summary>
		/// フォームの初期化
		/// </summary>
		public FormParts(Control c)
		{
			// The control's colour is synced here because BackgroundColor's setter is the only
			// other place that touches it.
			type = PartsType.Form;
			targetctrl = c;
			targetctrl.BackColor = bgcolor;
			partslist = new PartsList();
		}

		/// <summary>
		/// フォーム描画
		/// </summary>
		public override void DrawArea(Graphics g, bool border)
		{
			base.DrawArea(g, border);
			// Drawn at its natural pixel size from the top-left corner; with no matching resource
			// only the base drawing remains.
			if (resource.ContainsKey( imghash)) {
				Image image = resource[imghash].image;
				Rectangle rc = new Rectangle(0, 0, image.Width, image.Height);
				g.DrawImage(image, rc, rc, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// フォームデータのエクスポート
		/// </summary>
		public override void Export(Stream s)
		{
			// Field order here is the on-disk layout, and Import reads it back in exactly this
			// sequence, so both must change together.
			PartsDataWriter bw = new PartsDataWriter(s, type);

			bw.Write(imghash);					// 背景画像
			bw.Write(bgcolor);					// 背景色（背景画像がない場合に利用される）
			bw.Write((byte)scale);				// 背景画像の拡大縮小
			bw.Write((byte)placement);			// フォーム設定
			bw.Write((byte)lrmotion);			// 左右Tilt
			bw.Write((byte)fbmotion);			// 前後Tilt

			// Called after all fields so the writer can record how much data this part wrote.
			bw.WriteDataSize();
		}

		/// <summary>
		/// フォームデータのインポート
		/// </summary>
		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader br = new PartsDataReader(s);

			// Mirrors Export's order: hash, colour, then four single-byte enum values.
			imghash = br.ReadInt32();
			bgcolor = br.ReadColor();
			scale = (ScaleType)br.ReadByte();
			placement = (Orientation)br.ReadByte();
			lrmotion = (TiltMotionType)br.ReadByte();
			fbmotion = (TiltMotionType)br.ReadByte();

			// Size is restored from the image when it is already loaded; otherwise it keeps its
			// default of 640×480.
			if (resource.ContainsKey( imghash))
				size = resource[imghash].image.Size;

			// Called after every field is read, so the stream ends up past this form record before
			// the parts are read.
			br.Skip();
		}

		/// <summary>
		/// スキン情報をファイルに保存する
		/// </summary>
		/// <param name="path">ファイルのパス</param>
		/// <param name="parent">親ウィンドウ</param>
		/// <returns></returns>
		public bool Save(string path, IWin32Window parent)
		{
			// Any exception is shown to the user and turns the result to false; the stream is
			// closed in every case.
			bool result = true;
			FileStream fs = null;
			try
			{
				// ファイルを作成
				fs = File.Create(path);

				// ファイルの識別子
				byte[] b = Encoding.UTF8.GetBytes("WCS");
				fs.Write(b, 0, b.Length);

				BinaryWriter bw = new BinaryWriter(fs);

				// フォーマットのバージョン
				bw.Write(PartsList.SkinVersion);

				// Each text is written as a ushort byte count followed by its UTF-8 bytes, the
				// same shape Load expects.
				b = Encoding.UTF8.GetBytes(name);
				bw.Write((ushort)b.Length);
				bw.Write(b);

				b = Encoding.UTF8.GetBytes(author);
				bw.Write((ushort)b.Length);
				bw.Write(b);

				b = Encoding.UTF8.GetBytes(desc);
				bw.Write((ushort)b.Length);
				bw.Write(b);

				// サムネイルの書き込み
				if (thumb == null || thumb.rawdata == null)
					bw.Write(0);
				else {
					// A thumbnail is an int length plus raw bytes; a length of 0 means no
					// thumbnail and no bytes follow.
					bw.Write(thumb.rawdata.Length);
					bw.Write(thumb.rawdata);
				}

				// イメージリソースのハッシュコード
				var h = new HashSet<int>();
				// The set collapses duplicates, so an image shared by the form and several parts
				// is stored once.
				AddImageHashes(h);
				foreach (PartsOnForm po in partslist)
					po.AddImageHashes(h);

				// イメージリソースの書き込み
				ushort cnt = 0;
				// The count is not known until the loop finishes, so a zero placeholder is written
				// here and patched afterwards.
				long pos1 = fs.Position;
				bw.Write((ushort)0);
				foreach (int hash in h)
				{
					// Hashes without a resource, such as 0 for "no background", are left out and
					// not counted.
					if (resource.ContainsKey(hash))
					{
						cnt ++;
						bw.Write(hash);
						bw.Write((uint)resource[hash].rawdata.Length);
						bw.Write(resource[hash].rawdata);
					}
				}
				// Jumps back to overwrite the placeholder with the real count, then returns to the
				// end so writing continues after the images.
				long pos2 = fs.Position;
				fs.Position = pos1;
				bw.Write(cnt);
				fs.Position = pos2;

				// フォームの情報を書き込む
				Export(fs);

				// 登録されているパーツの書き込み
				bw.Write((byte)partslist.Count);
				// The byte written just before this is the part count, which Load reads and
				// discards before building the list.
				partslist.Serialize(fs);
			}
			catch (Exception ex)
			{
				MessageBox.Show(parent, ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				result = false;
			}
			finally
			{
				// ファイルを閉じる
				if (fs != null)
					fs.Close();
			}
			return result;
		}

		/// <summary>
		/// スキン情報をファイルから読みこむ
		/// </summary>
		/// <param name="path">ファイルのパス</param>
		/// <param name="c">読み込む対象のフォーム</param>
		/// <returns>スキン情報</returns>
		public static FormParts Load(string path, Control c)
		{
			// On any failure the message is shown and null is returned instead of this partly
			// filled object.
			FormParts fp = new FormParts(c);

			FileStream fs = null;
			try
			{
				fs = File.OpenRead(path);

				byte[] buf = new byte[3];
				fs.Read(buf, 0, buf.Length);
				// Only the first three bytes are compared, so any file not starting with the "WCS"
				// marker is rejected before anything else is read.
				if (Encoding.UTF8.GetString(buf) != "WCS")
					throw new Exception("This is not Windows Controller Skin file.");

				BinaryReader br = new BinaryReader(fs);

				// スキンファイルのバージョン
				byte[] ver = br.ReadBytes(2);

				// 表示の設定
				// スキン名
				ushort l = br.ReadUInt16();
				string name = Encoding.UTF8.GetString(br.ReadBytes(l));

				// 作者名と解説文
				string author = "";
				string desc = "";
				// Author and description are read only when IsUpperVersion(ver, 2, 0) holds; for
				// files where it fails, both stay empty.
				if (IsUpperVersion(ver, 2, 0))
				{
					l = br.ReadUInt16();
					author = Encoding.UTF8.GetString(br.ReadBytes(l));
					l = br.ReadUInt16();
					desc = Encoding.UTF8.GetString(br.ReadBytes(l));
				}

				// サムネイル
				uint sz = br.ReadUInt32();
				ResImage thumb = null;
				if (sz > 0)
					thumb = new ResImage(br.ReadBytes((int)sz));

				// イメージリソース
				ushort cnt = br.ReadUInt16();
				for (int i = 0; i < cnt; i++)
				{
					int hash = br.ReadInt32();
					int datasz = (int)br.ReadUInt32();
					// An image whose hash is already in the shared dictionary is skipped by
					// seeking over its bytes, so the loaded copy is kept.
					if (resource.ContainsKey(hash))
						fs.Seek(datasz, SeekOrigin.Current);
					else
					{
						MemoryStream ms = new MemoryStream(br.ReadBytes(datasz));
						resource[hash] = new ResImage(ms);
						ms.Close();
					}
				}

				// フォーム（先頭の種類の1バイトを読み飛ばす）
				fs.ReadByte();
				// The byte consumed just before Import is the part type that PartsDataWriter puts
				// ahead of the form record.
				fp.Import(fs, ver);

				// サーフェイス
				// ファイルから FormParts に情報をインポートする
				fs.ReadByte();
				// The name, author, description and thumbnail are assigned only after everything
				// else has been parsed, so a failure part-way leaves none of them applied.
				fp.PartsList = new PartsList(fs, ver);
				fp.Name = name;
				fp.Author = author;
				fp.Description = desc;
				fp.Thumbnail = thumb;
			}
			catch (Exception ex)
			{
				MessageBox.Show(c, ex.Message, "Load error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
			return fp;
		}

		/// <summary>
		/// イメージリソースのハッシュコードを集める
		/// </summary>
		public override void AddImageHashes(HashSet<int> h)
		{
			// Adds the background hash even when it is 0; callers skip hashes that have no
			// resource.
			h.Add(imghash);
		}

		/// <summary>
		/// 保持しているリソースを出力させる
		/// </summary>
		public void ExportResources(string dir)
		{
			// Makes sure the directory ends with a separator so the file name can be appended
			// directly.
			if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				dir += Path.DirectorySeparatorChar;
			// イメージリソースのハッシュコード
			var h = new HashSet<int>();
			AddImageHashes(h);
			foreach (PartsOnForm po in partslist)
				po.AddImageHashes(h);

			// リソースをディレクトリに吐き出す
			ResImage ri;
			foreach (var hash in h)
			{
				if (resource.TryGetValue(hash, out ri))
				{
					var data = ri.rawdata;
					// Only PNG data (starting 0x89 'P' 'N') and JPEG data (starting FF D8 FF) are
					// written, each named by its hex hash, e.g. "1a2b.png"; any other data is
					// skipped.
					if (data.Length > 4)
					{
						string ext = null;
						if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N')
							ext = ".png";
						else if (data[0] == 0xff && data[1] == 0xd8 && data[2] == 0xff)
							ext = ".jpg";
						if (ext != null)
							File.WriteAllBytes(dir + hash.ToString("x") + ext, data);
					}
				}
			}
		}
	}
}
