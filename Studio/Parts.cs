/*
 * Defines designer parts that sit on a form: a stick or slider, a keyboard, a screen, a group
 * panel holding ten button pages, and a float panel holding one float page. Each part exposes grid
 * properties, draws a preview in DrawArea, and saves itself through Export and Import. Import must
 * read fields in exactly the order Export writes them, and some fields are read only when the
 * version bytes allow. Pages nest child records by calling each child's Export or Import on the
 * same stream. Images are referenced by int hashes, shown as hex strings in the grid and gathered
 * by AddImageHashes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Studio
{
	public class StickParts : PartsOnForm
	{

		/// <summary>
		/// The slide type decides which axes exist. Round uses both X and Y, Horizon only X, and
		/// Vertical only Y. The same test decides which fields Export and Import write.
		/// </summary>
		SlideType stype = SlideType.Round;
		SlidePosition spos;
		StickType sticktype_x;
		StickType sticktype_y = StickType.y;
		bool stabilize;
		int simg_hash;

		public StickParts()
		{
			type = PartsType.Stick;
		}

		[Category("Display")]
		[DisplayName("Stick Type")]
		public SlideType SlideType
		{
			get { return stype; }
			set { stype = value; }
		}

		[Category("Display")]
		[DisplayName("Default Position")]
		public SlidePosition DefaultPos
		{
			get { return spos; }
			set { spos = value; }
		}

		[Category("Action")]
		[DisplayName("Stabilize")]
		public bool Stabilize
		{
			get { return stabilize; }
			set { stabilize = value; }
		}

		[Category("Action")]
		[DisplayName("Slider X")]
		public StickType SliderX
		{
			get { return sticktype_x; }
			set { sticktype_x = value; }
		}

		[Category("Action")]
		[DisplayName("Slider Y")]
		public StickType SliderY
		{
			get { return sticktype_y; }
			set { sticktype_y = value; }
		}

		[Editor(typeof(FilteredImageEditor), typeof(UITypeEditor))]
		[Category("Display")]
		[DisplayName("Stick Image")]
		public string StickImage
		{
			// The hash is shown in hex, so 255 appears as "ff" and a negative hash as its
			// two's-complement form, such as -1 as "ffffffff". The setter turns the text back
			// through StringToInt32.
			get { return Convert.ToString(simg_hash, 16); }
			set
			{
				simg_hash = PartsBase.StringToInt32(value);
			}
		}

		public override void DrawArea(Graphics g, bool border)
		{
			Rectangle rect = this.partsrect;

			if (border)
			{
				Pen pen = new Pen(SystemColors.ActiveBorder);
				pen.DashStyle = DashStyle.Dot;
				// The shorter side sets the square that the Round preview is drawn in. For a
				// 100x60 part, size is 60 and the circle starts 20 px in from the left.
				int size = Math.Min(partsrect.Width, partsrect.Height);
				Rectangle r;
				if (stype == SlideType.Round)
				{
					r = new Rectangle(partsrect.Left + (partsrect.Width - size) / 2, partsrect.Top + (partsrect.Height - size) / 2, size, size);
					g.DrawEllipse(pen, r);
				}

				if (stype == SlideType.Round || stype == SlideType.Horizon)
				{
					int width = stype == SlideType.Round ? size : partsrect.Width;
					// The horizontal track is a 4 px bar centred vertically and inset 3 px on each
					// side. For Round with size 60 in a 100 px width, it starts at Left+23 and is
					// 54 px wide.
					r = new Rectangle(partsrect.Left + (partsrect.Width - width) / 2 + 3, partsrect.Top + partsrect.Height / 2 - 2, width - 6, 4);
					g.DrawRectangle(pen, r);
				}

				if (stype == SlideType.Round || stype == SlideType.Vertical)
				{
					int height = stype == SlideType.Round ? size : partsrect.Height;
					// The vertical track mirrors the horizontal one: a 4 px wide bar centred
					// horizontally, with its height inset by 3 px at top and bottom.
					r = new Rectangle(partsrect.Left + partsrect.Width / 2 - 2, partsrect.Top + (partsrect.Height - height) / 2 + 3, 4, height - 6);
					g.DrawRectangle(pen, r);
				}

				pen.Dispose();
			}

			// draw base image
			Image img = PartsBase.GetResImage(simg_hash);
			if (img != null)
			{
				Rectangle bound = new Rectangle(0, 0, img.Width, img.Height);
				// The image keeps its native size and is centred on the part. The clip below keeps
				// a larger image from drawing outside partsrect.
				Rectangle dest = new Rectangle(rect.X + rect.Width / 2 - bound.Width / 2, rect.Y + rect.Height / 2 - bound.Height / 2, bound.Width, bound.Height);
				g.SetClip(rect);
				g.DrawImage(img, dest, bound, GraphicsUnit.Pixel);
				g.ResetClip();
			}

			// The base drawing is done last, so it paints over the stick image.
			base.DrawArea(g, border);
		}

		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);

			ExportBase(w);

			// The write order here is the record layout, and Import must read it in the same
			// sequence.
			w.Write((byte)stype);
			if (stype == SlideType.Horizon || stype == SlideType.Round)
				w.Write((byte)sticktype_x);
			if (stype == SlideType.Vertical || stype == SlideType.Round)
				w.Write((byte)sticktype_y);
			// The default position is stored only for single-axis sliders. Round records omit it.
			if (stype != SlideType.Round)
				w.Write((byte)spos);
			w.Write(stabilize);

			w.Write(simg_hash);

			w.WriteDataSize();
		}

		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);

			ImportBase(r, ver);

			// The type must be read first, because it decides which of the axis and position bytes
			// follow.
			stype = (SlideType)r.ReadByte();
			if (stype == SlideType.Horizon || stype == SlideType.Round)
				sticktype_x = (StickType)r.ReadByte();
			if (stype == SlideType.Vertical || stype == SlideType.Round)
				sticktype_y = (StickType)r.ReadByte();
			if (stype != SlideType.Round)
				spos = (SlidePosition)r.ReadByte();
			stabilize = r.ReadBoolean();

			simg_hash = r.ReadInt32();

			r.Skip();
		}

		public override void AddImageHashes(HashSet<int> h)
		{
			h.Add(simg_hash);
		}
	}

	public class KeyboardParts : PartsOnForm
	{
		/// <summary>
		/// Defaults apply to any field that an older record does not contain.
		/// </summary>
		Color normalcolor = Color.White;
		Color presscolor = Color.LightGray;
		Color framecolor = Color.Gray;
		Color textcolor = Color.Gray;
		KeyboardLayout layout;

		public KeyboardParts()
		{
			type = PartsType.Keyboard;
		}

		[Category("Display")]
		[DisplayName("Key Color")]
		public Color NormalColor
		{
			get { return normalcolor; }
			set { normalcolor = value; }
		}

		[Category("Display")]
		[DisplayName("Pressed Key Color")]
		public Color PressColor
		{
			get { return presscolor; }
			set { presscolor = value; }
		}

		[Category("Display")]
		[DisplayName("Frame Color")]
		public Color FrameColor
		{
			get { return framecolor; }
			set { framecolor = value; }
		}

		[Category("Display")]
		[DisplayName("Text Color")]
		public Color TextColor
		{
			get { return textcolor; }
			set { textcolor = value; }
		}

		[Category("Display")]
		[DisplayName("Layout")]
		public KeyboardLayout KeyboardLayout
		{
			get { return layout; }
			set { layout = value; }
		}

		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);

			ExportBase(w);

			// Colours are written frame first, then normal, pressed and text, followed by the
			// layout byte.
			w.Write(framecolor);
			w.Write(normalcolor);
			w.Write(presscolor);
			w.Write(textcolor);
			w.Write((byte)layout);

			w.WriteDataSize();
		}

		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);

			ImportBase(r, ver);

			framecolor = r.ReadColor();
			normalcolor = r.ReadColor();
			presscolor = r.ReadColor();

			// The text colour exists only from version 1.2 or any major of 2 and up. A version of
			// {1,1} skips it and keeps Gray.
			if (ver[0] >= 2 || (ver[0] >= 1 && ver[1] >= 2))
			{
				textcolor = r.ReadColor();
			}
			// The layout byte needs version 1.4 or major 2. Older records leave layout at its enum
			// default.
			if (ver[0] >= 2 || (ver[0] >= 1 && ver[1] >= 4))
			{
				layout = (KeyboardLayout)r.ReadByte();
			}
			r.Skip();
		}
	}

	public class ScreenParts : PartsOnForm
	{
		bool showmode = true;
		byte displayno = 0;

		public ScreenParts()
		{
			type = PartsType.Screen;
		}

		[Category("Display")]
		[DisplayName("Display Mode")]
		public bool DisplayMode
		{
			get { return showmode; }
			set { showmode = value; }
		}

		[Category("Display")]
		[DisplayName("Display Number")]
		public byte DisplayNumber
		{
			get { return displayno; }
			set { displayno = value; }
		}

		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);

			ExportBase(w);

			w.Write(showmode);
			w.Write(displayno);

			w.WriteDataSize();
		}

		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);

			ImportBase(r, ver);

			showmode = r.ReadBoolean();
			// The display number is read only when IsUpperVersion accepts ver against 2.0.
			// Otherwise it stays 0.
			if (IsUpperVersion(ver, 2, 0))
				displayno = r.ReadByte();

			r.Skip();
		}

		public override void DrawArea(Graphics g, bool border)
		{
			// The screen preview is a solid black fill under the base drawing.
			g.FillRectangle(Brushes.Black, partsrect);
			base.DrawArea(g, border);
		}
	}

	public class ButtonPage : PartsBase
	{
		PartsList plist;
		int bgimg_hash;

		[Browsable(false)]
		public PartsList PartsList
		{
			get { return plist; }
		}

		public ButtonPage()
		{
			plist = new PartsList();
		}

		[Editor(typeof(FilteredImageEditor), typeof(UITypeEditor))]
		[Category("Display")]
		[DisplayName("Background Image")]
		public string BackImage
		{
			get
			{
				return Convert.ToString(bgimg_hash, 16);
			}
			set
			{
				bgimg_hash = PartsBase.StringToInt32(value);
			}
		}

		[Browsable(false)]
		public Image BgImg
		{
			get { return GetResImage(bgimg_hash); }
		}

		public override void DrawArea(Graphics g, bool border)
		{
			base.DrawArea(g, border);

			Image bgimg = PartsBase.GetResImage(bgimg_hash);
			if (bgimg != null)
			{
				RectangleF bound = new RectangleF(0, 0, bgimg.Width, bgimg.Height);
				g.DrawImage(bgimg, bound, bound, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// A page is written raw, with no parts header or size. The record holds the background
		/// hash, a one-byte child count (so 0 to 255 children), then each child's own record.
		/// </summary>
		public override void Export(Stream s)
		{
			BinaryWriter w = new BinaryWriter(s);
			w.Write(bgimg_hash);

			w.Write((byte)plist.Count);

			foreach (PartsOnForm p in plist)
			{
				p.Export(s);
			}
		}

		public override void Import(Stream s, byte[] ver)
		{
			BinaryReader r = new BinaryReader(s);
			bgimg_hash = r.ReadInt32();

			// For each child, one byte read straight from the stream picks the class through
			// CreateParts. That child's Import then reads the rest of its record.
			int count = r.ReadByte();
			plist = new PartsList();
			for (int i = 0; i < count; i++)
			{
				PartsOnForm p = PartsOnForm.CreateParts((PartsType)s.ReadByte());
				p.Import(s, ver);
				plist.AppendParts(p);
			}
			// InitHistory is called once, after every child has been appended.
			plist.InitHistory();
		}

		public override void AddImageHashes(HashSet<int> h)
		{
			h.Add(bgimg_hash);
		}
	}

	public class GroupPanelParts : PartsOnForm
	{
		/// <summary>
		/// All ten pages are created in the constructor, so bpages never holds null entries.
		/// </summary>
		const int pages = 10;

		ButtonPage[] bpages;

		ChangeAnim anim;
		bool touchmove = true;

		[Category("Display")]
		[DisplayName("Changing Animation")]
		public ChangeAnim ChangeAnim
		{
			get { return anim; }
			set { anim = value; }
		}
		[Category("Action")]
		[DisplayName("Page by touch")]
		public bool PageByTouch
		{
			get { return touchmove; }
			set { touchmove = value; }
		}

		public GroupPanelParts()
		{
			type = PartsType.GroupPanel;

			bpages = new ButtonPage[pages];
			for (int i = 0; i < pages; i++)
			{
				bpages[i] = new ButtonPage();
			}
		}

		public ButtonPage GetPage(int page)
		{
			// Only indexes 0 to 9 are valid. Any other index throws IndexOutOfRangeException.
			return bpages[page];
		}

		public override void DrawArea(Graphics g, bool border)
		{
			base.DrawArea(g, border);
			g.SetClip(partsrect);

			// draw background image of first page
			Image bgimg = bpages[0].BgImg;
			if (bgimg != null)
			{
				g.DrawImage(bgimg, new Rectangle(partsrect.Left, partsrect.Top, bgimg.Width, bgimg.Height), new Rectangle(0, 0, bgimg.Width, bgimg.Height), GraphicsUnit.Pixel);
			}
			g.ResetClip();
		}

		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);

			ExportBase(w);

			w.Write((byte)anim);

			// export valid pages only
			int count = 0;
			foreach (ButtonPage page in bpages)
			{
				if (page.PartsList.Count > 0)
					count++;
			}
			w.Write((byte)count);
			foreach (ButtonPage page in bpages)
			{
				if (page.PartsList.Count > 0)
					page.Export(s);
			}

			// The touch flag follows the page records. Import reads it only for version 1.3 and
			// up.
			w.Write(touchmove);

			w.WriteDataSize();
		}

		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);

			ImportBase(r, ver);

			anim = (ChangeAnim)r.ReadByte();
			byte count = r.ReadByte();
			// The pages read fill bpages from index 0 in the order they were written. A count
			// above 10 throws.
			for (int i = 0; i < count; i++)
			{
				bpages[i].Import(s, ver);
			}

			if (ver[0] > 1 || (ver[0] == 1 && ver[1] >= 3))
			{
				touchmove = r.ReadBoolean();
			}

			r.Skip();
		}

		public override void AddImageHashes(HashSet<int> h)
		{
			// Empty pages contribute nothing, including their background hash. This matches the
			// pages that Export writes.
			foreach (ButtonPage page in bpages)
			{
				if (page.PartsList.Count > 0)
				{
					page.AddImageHashes(h);
					foreach (PartsOnForm p in page.PartsList)
						p.AddImageHashes(h);
				}
			}
		}
	}

	public class FloatPage : PartsBase
	{
		PartsList plist;
		/// <summary>
		/// The owning panel is kept so the page can draw the panel's background.
		/// </summary>
		FloatPanelParts fparts;

		[Browsable(false)]
		public PartsList PartsList
		{
			get { return plist; }
		}

		public FloatPage(FloatPanelParts fp)
		{
			fparts = fp;
			plist = new PartsList();
		}

		public override void DrawArea(Graphics g, bool border)
		{
			base.DrawArea(g, border);

			// The page preview uses the owner's background colour and image, drawn after the base.
			fparts.DrawBackground(g);
		}

		public override void Export(Stream s)
		{
			// Like ButtonPage, this writes a single count byte straight to the stream, followed by
			// each child's record.
			s.WriteByte((byte)plist.Count);

			foreach (PartsOnForm p in plist)
			{
				p.Export(s);
			}
		}

		public override void Import(Stream s, byte[] ver)
		{
			int count = s.ReadByte();
			plist = new PartsList();
			for (int i = 0; i < count; i++)
			{
				PartsOnForm p = PartsOnForm.CreateParts((PartsType)s.ReadByte());
				p.Import(s, ver);
				plist.AppendParts(p);
			}
			plist.InitHistory();
		}
	}

	public class FloatPanelParts : PartsOnForm
	{
		FloatPage page;
		int nimg_hash, pimg_hash;

		FloatPosition fpos = FloatPosition.Bottom;
		bool margin = true, circle;
		Color fcolor = Color.Gray, bcolor = Color.White;
		int bgimg_hash;
		bool scaling;

		public FloatPanelParts()
		{
			type = PartsType.FloatPanel;

			page = new FloatPage(this);
		}

		[Browsable(false)]
		public FloatPage FloatPageParts
		{
			get { return page; }
		}

		[Editor(typeof(FilteredImageEditor), typeof(UITypeEditor))]
		[Category("Display")]
		[DisplayName("Default Image")]
		public string DefaultImage
		{
			get
			{
				return Convert.ToString(nimg_hash, 16);
			}
			set
			{
				nimg_hash = PartsBase.StringToInt32(value);
			}
		}

		[Editor(typeof(FilteredImageEditor), typeof(UITypeEditor))]
		[Category("Display")]
		[DisplayName("Pushed Image")]
		public string PushImage
		{
			get
			{
				return Convert.ToString(pimg_hash, 16);
			}
			set
			{
				pimg_hash = PartsBase.StringToInt32(value);
			}
		}

		[Category("Display")]
		[DisplayName("Float Position")]
		public FloatPosition FloatPosition
		{
			get { return fpos; }
			set { fpos = value; }
		}
		[Category("Display")]
		[DisplayName("Margin")]
		public bool Margin
		{
			get { return margin; }
			set { margin = value; }
		}
		[Category("Action")]
		public bool Circle
		{
			get { return circle; }
			set { circle = value; }
		}

		[Category("Display")]
		[DisplayName("Frame Color")]
		public Color FrameColor
		{
			get { return fcolor; }
			set { fcolor = value; }
		}

		[Category("Display")]
		[DisplayName("Background Color")]
		public Color BackColor
		{
			get { return bcolor; }
			set { bcolor = value; }
		}

		[Editor(typeof(FilteredImageEditor), typeof(UITypeEditor))]
		[Category("Display")]
		[DisplayName("Background Image")]
		public string BackImage
		{
			get
			{
				return Convert.ToString(bgimg_hash, 16);
			}
			set
			{
				bgimg_hash = PartsBase.StringToInt32(value);
			}
		}

		[Category("Display")]
		[DisplayName("Scaling")]
		public bool Scaling
		{
			get { return scaling; }
			set { scaling = value; }
		}

		public void DrawBackground(Graphics g)
		{
			// Clear paints the whole surface. The image is then centred within g.ClipBounds, so
			// the caller's clip decides where it lands.
			g.Clear(bcolor);
			Image bgimg = PartsBase.GetResImage(bgimg_hash);
			if (bgimg != null)
			{
				Rectangle bound = new Rectangle(0, 0, bgimg.Width, bgimg.Height);
				Rectangle dest = new Rectangle(((int)g.ClipBounds.Width - bound.Width) / 2, ((int)g.ClipBounds.Height - bound.Height) / 2, bound.Width, bound.Height);
				g.DrawImage(bgimg, dest, bound, GraphicsUnit.Pixel);
			}
		}

		public override void DrawArea(Graphics g, bool border)
		{
			Rectangle rect = this.partsrect;

			// draw image
			Image img = PartsBase.GetResImage(nimg_hash);
			if (img != null)
			{
				RectangleF bound = new RectangleF(0, 0, img.Width, img.Height);
				RectangleF dest = new RectangleF(rect.X + rect.Width / 2 - bound.Width / 2, rect.Y + rect.Height / 2 - bound.Height / 2, bound.Width, bound.Height);
				g.DrawImage(img, dest, bound, GraphicsUnit.Pixel);
				// drawicon tells base.DrawArea whether an image was drawn. It must be set before
				// the base call below.
				drawicon = false;
			}
			else
			{
				drawicon = true;
			}

			if (circle)
			{
				Pen pen = new Pen(SystemColors.ActiveBorder);
				pen.DashStyle = DashStyle.Dot;
				// The ellipse fills the full part rectangle, so a non-square part gives an oval.
				g.DrawEllipse(pen, rect);
				pen.Dispose();
			}

			base.DrawArea(g, border);
		}

		public override void Export(Stream s)
		{
			PartsDataWriter w = new PartsDataWriter(s, type);

			ExportBase(w);

			// Flags come first, then the three image hashes and two colours, then the nested page,
			// all before WriteDataSize.
			w.Write(margin);
			w.Write(circle);
			w.Write((byte)fpos);
			w.Write(scaling);

			w.Write(nimg_hash);
			w.Write(pimg_hash);
			w.Write(bgimg_hash);
			w.Write(bcolor);
			w.Write(fcolor);

			page.Export(s);

			w.WriteDataSize();
		}

		public override void Import(Stream s, byte[] ver)
		{
			PartsDataReader r = new PartsDataReader(s);

			ImportBase(r, ver);

			margin = r.ReadBoolean();
			circle = r.ReadBoolean();
			fpos = (FloatPosition)r.ReadByte();
			// Scaling is read when the major version is 2 or more, or the minor is 2 or more at
			// any major. For example, {1,2} reads it and {1,1} does not.
			if (ver[0] >= 2 || ver[1] >= 2)
			{
				scaling = r.ReadBoolean();
			}

			nimg_hash = r.ReadInt32();
			pimg_hash = r.ReadInt32();
			bgimg_hash = r.ReadInt32();
			bcolor = r.ReadColor();
			fcolor = r.ReadColor();

			// The nested page is read inside this record, before Skip, to match its place in
			// Export.
			page.Import(s, ver);

			r.Skip();
		}

		public override void AddImageHashes(HashSet<int> h)
		{
			h.Add(nimg_hash);
			h.Add(pimg_hash);
			h.Add(bgimg_hash);
			// Child hashes come only from the single float page.
			foreach (PartsOnForm p in page.PartsList)
				p.AddImageHashes(h);
		}
	}
}
