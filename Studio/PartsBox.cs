/*
 * Turns a picture box into a design surface for laying out parts on a skin form: it selects,
 * drags, resizes, aligns, copies and pastes parts, saves and loads files, and can step into group
 * panel pages and float panels. Three fields must always move together: formparts is the root
 * form, current_parts is the container being edited, and partslist is that container's list.
 * AttachForm must run before any handler that uses mform, and pgrid must be set before AttachClass
 * is reached. The mouse works as a cycle: a move without capture hit-tests and stores cstate and
 * navipos, a press picks a drag or a rubber band from them, captured moves apply deltas, and the
 * release commits the change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Studio
{
	public class PartsBox : PictureBox
	{
		/// <summary>
		/// Clipboard format name under which copy stores the serialized selection as a byte array
		/// and paste looks for it.
		/// </summary>
		public static readonly string WCPartsList = "WCPartsList";

		/// <summary>
		/// Target edge or center that ArrangeAlign lines the selected parts up to.
		/// </summary>
		enum ArrangeAlignment
		{
			Top,
			Right,
			Bottom,
			Left,
			HCenter,
			VCenter
		}
		/// <summary>
		/// Flags tested bit by bit in ArrangeSize, so Both copies width and height.
		/// </summary>
		[Flags]
		enum SizeArrange
		{
			Width = 1,
			Height = 2,
			Both = Width | Height
		}

		// contained info
		internal PartsList    partslist;
		internal PropertyGrid pgrid;
		internal MainForm     mform;

		/// <summary>
		/// current_parts is the form, a button page or a float page, and partslist is always its
		/// PartsList; each navigation step reassigns both.
		/// </summary>
		internal FormParts    formparts;
		internal PartsBase    current_parts;
		        /// <summary>
		        /// Set on the first arrow key press and cleared on its release, so a held key moves
		        /// parts on every repeat while history is recorded once in OnKeyUp.
		        /// </summary>
		        bool          keydown;

		// attached info
		PartsStatus  cstate;
		/// <summary>
		/// Which edges a drag or arrow key changes, together with cstate, the hit-test result of
		/// the last uncaptured mouse move; All offsets the whole rectangle.
		/// </summary>
		NaviPosition navipos;
		/// <summary>
		/// Anchor corner of a rubber band; during a drag it holds the previous mouse position, so
		/// each move applies only the step since the last event.
		/// </summary>
		Point        startpos;

		// 矩形範囲指定モード
		bool rectanglemode;

		/// <summary>
		/// Smallest width and height that resizing in MoveParts allows.
		/// </summary>
		const int GRIDSIZE = 10;

		#region initialize
		/// <summary>
		/// Starts with an empty form that is both the root and the current container.
		/// </summary>
		public PartsBox()
		{
			formparts = new FormParts(this);
			current_parts = formparts;
			partslist = formparts.PartsList;
			ClientSize = new Size(640, 480);
		}

		/// <summary>
		/// Toolbar and context menu items share the same handlers, so each command behaves the same
		/// from either menu.
		/// </summary>
		public void AttachForm(MainForm m)
		{
			mform = m;

			// mainform menu

			m.tsUndo.Click += OnClickUndo;
			m.tsRedo.Click += OnClickRedo;

			m.tsHCenter.Click += OnClickAlignHCenter;
			m.tsHeight.Click  += OnClickSizeHeight;
			m.tsLeft.Click    += OnClickAlignLeft;
			m.tsRight.Click   += OnClickAlignRight;
			m.tsTop.Click     += OnClickAlignTop;
			m.tsVCenter.Click += OnClickAlignVCenter;
			m.tsWidth.Click   += OnClickSizeWidth;
			m.tsBoth.Click    += OnClickSizeBoth;
			m.tsBottom.Click  += OnClickAlignBottom;

			m.tsBorder.CheckedChanged += OnBorderCheckChanged;

			m.tsCopy.Click   += OnClickCopy;
			m.tsCut.Click    += OnClickCut;
			m.tsPaste.Click  += OnClickPaste;
			m.tsDelete.Click += OnClickDelete;

			m.tsSave.Click   += OnClickSave;
			m.tsSaveAs.Click += OnClickSaveAs;
			m.tsOpen.Click   += OnClickLoad;
			m.tsExRes.Click  += OnClickExRes;

			// contextmenu

			ContextMenuStrip = m.cmenu;

			m.cmUndo.Click += OnClickUndo;
			m.cmRedo.Click += OnClickRedo;

			m.cmHCenter.Click += OnClickAlignHCenter;
			m.cmHeight.Click += OnClickSizeHeight;
			m.cmLeft.Click += OnClickAlignLeft;
			m.cmRight.Click += OnClickAlignRight;
			m.cmTop.Click += OnClickAlignTop;
			m.cmVCenter.Click += OnClickAlignVCenter;
			m.cmWidth.Click += OnClickSizeWidth;
			m.cmBoth.Click += OnClickSizeBoth;
			m.cmBottom.Click += OnClickAlignBottom;

			m.cmCopy.Click += OnClickCopy;
			m.cmCut.Click += OnClickCut;
			m.cmPaste.Click += OnClickPaste;
			m.cmDelete.Click += OnClickDelete;

			m.cmSendBack.Click += OnClickSendBack;

			// page change

			m.tsPage.SelectedIndexChanged += OnPageChanged;
			m.tsBack.Click += OnClickBack;
		}
		#endregion

		#region Menu commands
		/// <summary>
		/// Repaints so OnPaint reads the new tsBorder state.
		/// </summary>
		void OnBorderCheckChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// A dialog is shown for Save As or when no path is remembered; otherwise the last path is
		/// overwritten. LastSavePath changes only when Save returns true, so a failed save keeps
		/// the previous path.
		/// </summary>
		public void SavePartsList(bool saveas)
		{
			string filename;

			if(saveas || String.IsNullOrEmpty(FileUtility.LastSavePath)) {
				// ファイルダイアログを表示する
				using(SaveFileDialog savedlg = new SaveFileDialog()) {
					savedlg.DefaultExt       = ".wcs";
					savedlg.FileName         = "notitle.wcs";
					savedlg.Filter           = "WinController Skin(*.wcs)|*.wcs|All Files(*.*)|*.*";

					// IsPathRooted is false for an empty or relative path, and then the dialog
					// opens in its default folder.
					if(Path.IsPathRooted(FileUtility.LastSavePath)) {
						savedlg.InitialDirectory = Path.GetDirectoryName(FileUtility.LastSavePath);
					}

					if(savedlg.ShowDialog() == DialogResult.Cancel) {
						return;
					}
					filename = savedlg.FileName;
				}
			} else {
				filename = FileUtility.LastSavePath;
			}

			if(formparts.Save(filename, this)) {
				FileUtility.LastSavePath = filename;
			}
		}

		void OnClickSave(object sender, EventArgs e)
		{
			SavePartsList(false);
		}
		void OnClickSaveAs(object sender, EventArgs e)
		{
			SavePartsList(true);
		}

		void OnClickLoad(object sender, EventArgs e)
		{
			using(OpenFileDialog opendlg = new OpenFileDialog()) {
				opendlg.DefaultExt = ".wcs";
				opendlg.FileName   = "*.wcs";
				opendlg.Filter     = "WinController Skin(*.wcs)|*.wcs|All Files(*.*)|*.*";

				if(Path.IsPathRooted(FileUtility.LastSavePath)) {
					opendlg.InitialDirectory = Path.GetDirectoryName(FileUtility.LastSavePath);
				}

				if(opendlg.ShowDialog() == DialogResult.Cancel) {
					return ;
				}

				LoadParts(opendlg.FileName);
			}
		}

		/// <summary>
		/// Writes the form's resources into the chosen folder.
		/// </summary>
		void OnClickExRes(object sender, EventArgs e)
		{
			FolderBrowserDialog expdlg = new FolderBrowserDialog();
			expdlg.Description = "Please select exported images destination.";
			if(expdlg.ShowDialog() == DialogResult.Cancel) {
				return;
			}

			formparts.ExportResources(expdlg.SelectedPath);
		}

		/// <summary>
		/// When Load returns null, an empty form takes its place and LastSavePath becomes empty, so
		/// the next Save prompts for a name. The box takes the loaded form's size and color, and
		/// the property grid shows the form.
		/// </summary>
		public void LoadParts(string path)
		{
			FormParts newform = FormParts.Load(path, this);
			if(newform == null) {
				// create empty form
				newform = new FormParts(this);
				path = string.Empty;
			}

			FileUtility.LastSavePath = path;

			formparts     = newform;
			partslist     = newform.PartsList;
			current_parts = formparts;

			BackColor  = formparts.BackgroundColor;
			ClientSize = formparts.Size;

			Refresh();

			AttachClass(current_parts);
			mform.UpdateMenu(partslist);
		}
		/// <summary>
		/// Does nothing with an empty selection. Passing true to SetDataObject keeps the data on
		/// the clipboard after the application exits.
		/// </summary>
		void OnClickCopy(object sender, EventArgs e)
		{
			if(partslist.SelectedCount > 0) {
				Clipboard.Clear();
				DataObject obj    = new DataObject();
				byte[]     data   = partslist.SerializeSelection();
				obj.SetData(WCPartsList, data);
				Clipboard.SetDataObject(obj, true);
				mform.UpdateMenu(partslist);
			}
		}
		/// <summary>
		/// Pasted parts are shifted so the group's top-left corner lands on pastePoint, keeping
		/// their layout: parts at (30,40) and (50,60) pasted at (100,100) end up at (100,100) and
		/// (120,120).
		/// </summary>
		void OnClickPaste(object sender, EventArgs e)
		{
			if(Clipboard.ContainsData(WCPartsList) == false) {
				return;
			}

			Point pastePoint = new Point(0, 0);

			// From the context menu, the menu's own position, converted to client coordinates,
			// becomes the paste point when it falls inside the box; every other case pastes at the
			// origin.
			if(sender is ToolStripDropDownItem) {
				// context menu paste
				ToolStripDropDownItem item = (ToolStripDropDownItem)sender;
				Point pos_in_box = this.PointToClient(item.Owner.Location);

				if(pos_in_box.X >= 0 && pos_in_box.Y >= 0) {
					Rectangle boxRect = this.ClientRectangle;
					if(boxRect.Contains(pos_in_box)) {
						pastePoint = pos_in_box;
					}
				}
			}

			// must deserialize from clipboard
			byte[] data = (byte[])Clipboard.GetData(WCPartsList);
			List<PartsOnForm> plist = PartsList.Deserialize(data);

			// Starting at MaxValue makes the first part's coordinates the minimum; an empty list
			// leaves the loop below with nothing to add.
			Point topleft_pos = new Point(Int32.MaxValue, Int32.MaxValue);
			foreach(PartsOnForm p in plist) {
				Point pos = p.partsrect.Location;
				topleft_pos.X = Math.Min(topleft_pos.X, pos.X);
				topleft_pos.Y = Math.Min(topleft_pos.Y, pos.Y);
			}

			// The pasted parts become the only selection.
			partslist.ResetSelection();

			foreach(PartsOnForm p in plist) {
				p.partsrect.X += (-topleft_pos.X + pastePoint.X);
				p.partsrect.Y += (-topleft_pos.Y + pastePoint.Y);

				partslist.AppendParts(p);
				partslist.AddSelection(p);
			}

			// The grid shows a pasted part only when exactly one was pasted.
			if(partslist.SelectedCount == 1) {
				AttachClass(partslist.OnlySelectedParts);
			}

			partslist.UpdateHistory();
			mform.UpdateMenu(partslist);
			this.Refresh();
		}
		/// <summary>
		/// Both steps check SelectedCount, so cutting with nothing selected does nothing.
		/// </summary>
		void OnClickCut(object sender, EventArgs e)
		{
			OnClickCopy(sender, e);
			OnClickDelete(sender, e);
		}
		void OnClickDelete(object sender, EventArgs e)
		{
			if(partslist.SelectedCount > 0) {
				partslist.RemoveSelectionParts();
				ResetSelection();
			}
		}
		void OnClickSendBack(object sender, EventArgs e)
		{
			partslist.SendBack();
			Refresh();
		}

		/// <summary>
		/// Shared by delete, undo and redo, so the selection, grid, drawing and menu all follow the
		/// changed list.
		/// </summary>
		void ResetSelection()
		{
			partslist.ResetSelection();
			AttachClass(current_parts);
			Refresh();
			mform.UpdateMenu(partslist);
		}
		void OnClickUndo(object sender, EventArgs e)
		{
			partslist.Undo();
			ResetSelection();
		}
		void OnClickRedo(object sender, EventArgs e)
		{
			partslist.Redo();
			ResetSelection();
		}
		#endregion

		#region Arrange and Sizing
		/// <summary>
		/// With one part selected, it aligns to the box: edges use ClientSize, centering uses Width
		/// and Height. With several, they align to the extreme edge of the selection, so lefts of
		/// 20 and 35 both become 20. Returns false with nothing selected.
		/// </summary>
		bool ArrangeAlign(ArrangeAlignment align)
		{
			if(partslist.SelectedCount == 0) {
				return false;
			}

			if(partslist.SelectedCount == 1) {
				// 1個だったら、フォームデータ基準で
				PartsOnForm p = partslist.SelectionList[0];
				switch(align) {
				case ArrangeAlignment.Bottom:
					p.partsrect.Y = ClientSize.Height - p.partsrect.Height;
					break;
				case ArrangeAlignment.Left:
					p.partsrect.X = 0;
					break;
				case ArrangeAlignment.Right:
					p.partsrect.X = ClientSize.Width - p.partsrect.Width;
					break;
				case ArrangeAlignment.Top:
					p.partsrect.Y = 0;
					break;
				case ArrangeAlignment.HCenter:
					p.partsrect.X = (Width - p.partsrect.Width) / 2;
					break;
				case ArrangeAlignment.VCenter:
					p.partsrect.Y = (Height - p.partsrect.Height) / 2;
					break;
				}
			}
			else {
				// 複数のアイテムを整列する
				int near, far;
				// Right and Bottom look for a maximum and start near low; the other modes look for
				// a minimum and start near at MaxValue, and the center modes also track the
				// maximum far edge in far.
				if(align == ArrangeAlignment.Right || align == ArrangeAlignment.Bottom) {
					near = Int32.MinValue;
					far  = 0;
				}
				else {
					near = Int32.MaxValue;
					far  = Int32.MinValue;
				}

				// ベースをみつける
				foreach(PartsOnForm parts in partslist.SelectionList) {
					switch(align) {
					case ArrangeAlignment.Bottom:
						near = Math.Max(near, parts.partsrect.Bottom);
						break;
					case ArrangeAlignment.Left:
						near = Math.Min(near, parts.partsrect.Left);
						break;
					case ArrangeAlignment.Right:
						near = Math.Max(near, parts.partsrect.Right);
						break;
					case ArrangeAlignment.Top:
						near = Math.Min(near, parts.partsrect.Top);
						break;

					case ArrangeAlignment.HCenter:
						near = Math.Min(near, parts.partsrect.Left);
						far  = Math.Max(far, parts.partsrect.Right);
						break;
					case ArrangeAlignment.VCenter:
						near = Math.Min(near, parts.partsrect.Top);
						far  = Math.Max(far, parts.partsrect.Bottom);
						break;
					}
				}

				// Center modes use the middle of the selection's span: lefts from 10 and rights up
				// to 110 give 60, so a 40-wide part gets X = 40.
				if(align == ArrangeAlignment.HCenter ||
				   align == ArrangeAlignment.VCenter) {
					near = (far + near)/2;
				}

				// ベースに合わせて移動する
				foreach(PartsOnForm parts in partslist.SelectionList) {
					// Right and Bottom subtract the part's size so its far edge lands on the base
					// line.
					switch(align) {
					case ArrangeAlignment.Bottom:
						parts.partsrect.Y = near - parts.partsrect.Height;
						break;
					case ArrangeAlignment.Left:
						parts.partsrect.X = near;
						break;
					case ArrangeAlignment.Right:
						parts.partsrect.X = near - parts.partsrect.Width;
						break;
					case ArrangeAlignment.Top:
						parts.partsrect.Y = near;
						break;
					case ArrangeAlignment.HCenter:
						parts.partsrect.X = near - parts.partsrect.Width/2;
						break;
					case ArrangeAlignment.VCenter:
						parts.partsrect.Y = near - parts.partsrect.Height/2;
						break;
					}
				}
			}

			Refresh();
			// Recorded after all parts have moved, so one alignment is one undo step.
			partslist.UpdateHistory();
			return true;
		}

		void OnClickAlignTop(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.Top);
		}

		void OnClickAlignRight(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.Right);
		}

		void OnClickAlignBottom(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.Bottom);
		}

		void OnClickAlignLeft(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.Left);
		}

		void OnClickAlignHCenter(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.HCenter);
		}

		void OnClickAlignVCenter(object sender, EventArgs e)
		{
			ArrangeAlign(ArrangeAlignment.VCenter);
		}

		/// <summary>
		/// Needs at least two parts. The first entry of SelectionList sets the size; if it is
		/// 80×30, the Width flag makes every other part 80 wide and leaves its height.
		/// </summary>
		bool ArrangeSize(SizeArrange arrange)
		{
			if(partslist.SelectedCount <= 1) {
				return false;
			}

			// take arrange base
			PartsOnForm parts0 = partslist.SelectionList[0];
			int stdwidth  = parts0.partsrect.Width;
			int stdheight = parts0.partsrect.Height;

			foreach(PartsOnForm parts in partslist.SelectionList) {
				if(parts == parts0) {
					// first item
					continue;
				}

				if((arrange & SizeArrange.Width) != 0) {
					parts.partsrect.Width = stdwidth;
				}
				if((arrange & SizeArrange.Height) != 0) {
					parts.partsrect.Height = stdheight;
				}
			}
			Refresh();
			partslist.UpdateHistory();
			return true;
		}

		void OnClickSizeWidth(object sender, EventArgs e)
		{
			ArrangeSize(SizeArrange.Width);
		}

		void OnClickSizeHeight(object sender, EventArgs e)
		{
			ArrangeSize(SizeArrange.Height);
		}

		void OnClickSizeBoth(object sender, EventArgs e)
		{
			ArrangeSize(SizeArrange.Both);
		}
		#endregion

		#region Forms events
		#region GotFocus/OnClick override
		/// <summary>
		/// Clicking refreshes the grid and menu even when the box already has focus.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			OnGotFocus(e);
		}

		/// <summary>
		/// The grid shows the container when nothing is selected, the part when one is, and nothing
		/// when several are.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			switch(partslist.SelectedCount) {
			case 0:
				AttachClass(current_parts);
				break;
			case 1:
				AttachClass(partslist.OnlySelectedParts);
				break;
			default:
				// multiple items selected
				AttachClass(null);
				break;
			}
			mform.UpdateMenu(partslist);

			base.OnGotFocus(e);
		}
		#endregion

		#region Mouse handling

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

			// A group panel is edited page by page. Its panel is stored in tsPage.Tag for
			// OnPageChanged. Setting SelectedIndex to the value it already has raises no change
			// event, so index 0 calls the handler directly.
			if(partslist.OnlySelectedParts is GroupPanelParts) {
				GroupPanelParts gPanel = (GroupPanelParts)partslist.OnlySelectedParts;
				ClientSize = gPanel.Rectangle.Size;
				BackColor  = SystemColors.Control;

				mform.tsPage.Tag = gPanel;
				mform.tsBack.Enabled = true;
				mform.tsPage.Enabled = true;

				if(mform.tsPage.SelectedIndex != 0) {
					mform.tsPage.SelectedIndex = 0;
				}
				else {
					OnPageChanged(mform.tsPage, e);
				}
			}
			else if(partslist.OnlySelectedParts is FloatPanelParts) {
				// A float panel is edited as its float page at the root form's size, with the page
				// selector turned off.
				FloatPanelParts fPanel = (FloatPanelParts)partslist.OnlySelectedParts;
				ClientSize = formparts.Size;
				BackColor  = SystemColors.Control;

				mform.tsBack.Enabled = true;
				mform.tsPage.Enabled = false;

				// Clears the history of the list being left, before partslist is replaced.
				partslist.ResetHistory();
				current_parts = fPanel.FloatPageParts;
				partslist = fPanel.FloatPageParts.PartsList;
				mform.UpdateMenu(partslist);
				Refresh();
			}
		}

		/// <summary>
		/// Returns to the root form. It clears the history of the list being left and starts fresh
		/// history on the root list, so undo cannot reach edits made inside a panel.
		/// </summary>
		void OnClickBack(object sender, EventArgs e)
		{
			mform.tsPage.Enabled = false;
			mform.tsBack.Enabled = false;

			partslist.ResetHistory();

			current_parts = formparts;
			partslist = formparts.PartsList;
			mform.UpdateMenu(partslist);

			partslist.InitHistory();

			ClientSize = formparts.Size;
			BackColor  = formparts.BackgroundColor;
			Refresh();
		}

		/// <summary>
		/// Ignored unless Tag holds a GroupPanelParts. The selected index picks the page that
		/// becomes the current container.
		/// </summary>
		void OnPageChanged(object sender, EventArgs e)
		{
			GroupPanelParts gPanel = mform.tsPage.Tag as GroupPanelParts;
			if(gPanel == null) {
				return;
			}

			partslist.ResetHistory();

			ButtonPage page = gPanel.GetPage(mform.tsPage.SelectedIndex);
			current_parts = page;
			partslist     = page.PartsList;
			mform.UpdateMenu(partslist);

			AttachClass(current_parts);
			Refresh();
		}

		/// <summary>
		/// Null empties the grid.
		/// </summary>
		void AttachClass(PartsBase parts)
		{
			pgrid.SelectedObject = parts;
			pgrid.Refresh();
		}
		#endregion

		/// <summary>
		/// 矢印キーはフォーカス移動ではなくパーツの移動に使う
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Masking off the modifiers lets Ctrl+arrow also count as an input key instead of
			// moving focus.
			Keys k = keyData & Keys.KeyCode;
			if(k == Keys.Left || k == Keys.Right || k == Keys.Up || k == Keys.Down) {
				return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// An arrow key without Ctrl moves the selection one pixel. With Ctrl it moves the right or
		/// bottom edge, so Ctrl+Left makes a part one pixel narrower, down to GRIDSIZE. Nothing
		/// moves during a rubber band.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			if(!keydown) {
				if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
				e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
					keydown = true;
				}
			}

			if(!rectanglemode) {
				if(keydown) {
					// Overwrites the value from hovering; the next uncaptured mouse move sets it
					// again.
					navipos = NaviPosition.None;

					bool ctrl = (e.Modifiers & Keys.Control) != 0;
					if(!ctrl) {
						// move
						navipos = NaviPosition.All;
					}

					int mx = 0;
					int my = 0;

					if(e.KeyCode == Keys.Left) {
						mx = -1;
						if(ctrl) {
							// right
							navipos |= NaviPosition.Right;
						}
					}
					else if(e.KeyCode == Keys.Right) {
						mx = 1;
						if(ctrl) {
							// right
							navipos |= NaviPosition.Right;
						}
					}

					if(e.KeyCode == Keys.Up) {
						my = -1;
						if(ctrl) {
							// bottom
							navipos |= NaviPosition.Bottom;
						}
					}
					else if(e.KeyCode == Keys.Down) {
						my = 1;
						if(ctrl) {
							// bottom
							navipos |= NaviPosition.Bottom;
						}
					}

					// History is not written on each step; OnKeyUp records the whole press.
					foreach(PartsOnForm parts in partslist.SelectionList) {
						MoveParts(parts, mx, my);
					}
					Refresh();
				}
			}
		}

		protected override void OnKeyUp (KeyEventArgs e)
		{
			base.OnKeyUp (e);

			if(keydown) {
				if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
				e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
					// notify to history.
					partslist.UpdateHistory();
					keydown = false;
				}
			}
		}

		/// <summary>
		/// The container is drawn first, then each part in list order, so later parts cover earlier
		/// ones. Border drawing is on until a main form is attached.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			bool border = true;

			if(mform != null) {
				border = mform.tsBorder.Checked;
			}

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

			current_parts.DrawArea(g, border);

			foreach(PartsBase p in partslist) {
				p.DrawArea(g, border);
			}

			// The rubber band spans startpos and the current mouse position. With the pointer tool
			// it is a dashed outline; otherwise it is a filled preview with the tool's icon at
			// half size, centered: a 100×60 band and a 32×32 icon draw 16×16 at (rx+42, ry+22).
			if(rectanglemode) {
				Point cpos = this.PointToClient(Control.MousePosition);
				int rx = Math.Min(startpos.X, cpos.X);
				int ry = Math.Min(startpos.Y, cpos.Y);
				int rw = Math.Abs(startpos.X - cpos.X);
				int rh = Math.Abs(startpos.Y - cpos.Y);

				Rectangle rect = new Rectangle(rx, ry, rw, rh);

				if(mform.SelectedParts == PartsType.Pointer) {
					using (Pen pen = new Pen(SystemColors.ControlDarkDark)) {
						pen.DashStyle = DashStyle.Dash;
						g.DrawRectangle(pen, rect);
					}
				}
				else {
					// The clip is one pixel larger because DrawRectangle draws the right and
					// bottom lines at X+Width and Y+Height, just past the filled area.
					Rectangle rect1 = rect;
					rect1.Width ++;
					rect1.Height ++;
					g.SetClip(rect1, CombineMode.Intersect);

					using(Pen pen = new Pen(SystemColors.ControlDarkDark))
					using(SolidBrush br = new SolidBrush(SystemColors.Window)) {
						g.FillRectangle(br, rect);

						Image img = PartsBase.GetPartsIcon(mform.SelectedParts);
						if(img != null) {
							Rectangle imgrect = new Rectangle(
								rx + ((rw - img.Width/2)/2), ry + ((rh - img.Height/2)/2),
								img.Width /2, img.Height /2);
							Rectangle orgrect = new Rectangle(0, 0,	img.Width, img.Height);
							g.DrawImage(img, imgrect, orgrect, GraphicsUnit.Pixel);
						}

						g.DrawRectangle(pen, rect);
					}
				}
				// Clears the clip so base.OnPaint is not limited to the band.
				g.ResetClip();
			}

			base.OnPaint (e);
		}

		public void ChangeSelectedParts (PartsBase selparts)
		{
			ChangeSelectedParts(new PartsBase[]{selparts});
		}

		/// <summary>
		/// Replaces the selection; each element must be a PartsOnForm, since the foreach casts it.
		/// </summary>
		public void ChangeSelectedParts (PartsBase[] selparts)
		{
			partslist.ResetSelection();

			foreach(PartsOnForm n in selparts) {
				partslist.AddSelection(n);
			}
			mform.UpdateMenu(partslist);
			Refresh();
		}

		/// <summary>
		/// Focus lets arrow keys reach OnKeyDown. The right button cancels a rubber band. The left
		/// button uses cstate from the last mouse move: empty space starts a rubber band, and a
		/// plain click on a part selects only that part. Ctrl adds an unselected part or drops a
		/// selected one.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// クリックでキー入力を受け取れるようにする
			Focus();
			if(e.Button == MouseButtons.Right) {
				if(rectanglemode) {
					Capture = false;
					rectanglemode = false;
				}
			}
			else {
				if(cstate.type == PartsStateType.None) {
					// start rectangle selection
					partslist.ResetSelection();
					rectanglemode = true;
					this.startpos = e.Location;
					this.Capture = true;
				}
				else if(cstate.type == PartsStateType.Parts ||
						cstate.type == PartsStateType.PartsSize) {
					bool ctrl_on = (ModifierKeys & Keys.Control) != 0;

					if(!cstate.parts.Selected) {
						if(!ctrl_on) {
							// first reset other selection
							partslist.ResetSelection();
						}
						partslist.AddSelection(cstate.parts);
						// Moves the part to the end of the list, so it is drawn over the others.
						partslist.MoveToLast(cstate.parts);
					}
					else {
						// mouse down on selected items
						if(ctrl_on) {
							// unselect item
							partslist.Unselect(cstate.parts);
						}
					}
				}

				// A drag starts only when the pressed part is still selected, so a Ctrl-click that
				// unselects it does not drag.
				if(cstate.parts != null && cstate.parts.Selected) {
					this.startpos = e.Location;
					this.Capture = true;
				}
			}
			mform.UpdateMenu(partslist);
			Invalidate();

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Applies a delta to one rectangle as navipos says. Left and Top move the origin and
		/// shrink the size, clamped at GRIDSIZE with the far edge fixed: X=0, W=30 and mx=25 give
		/// X=20, W=10. Right and Bottom change the size with the same floor. When navipos equals
		/// All, the rectangle is also offset.
		/// </summary>
		void MoveParts(PartsOnForm p, int mx, int my)
		{
			// Rectangle is a struct, so the edits go to this copy and are written back at the end.
			Rectangle prect = p.partsrect;

			if((navipos & NaviPosition.Left) != 0) {
				// left
				if(prect.X + mx > prect.Right - GRIDSIZE) {
					prect.X = prect.Right - GRIDSIZE;
					prect.Width = GRIDSIZE;
				}
				else {
					prect.X += mx;
					prect.Width -= mx;
				}
			}
			else if((navipos & NaviPosition.Right) != 0) {
				// right
				prect.Width += mx;
				if(prect.Width < GRIDSIZE) {
					prect.Width = GRIDSIZE;
				}
			}

			if((navipos & NaviPosition.Top) != 0) {
				// top
				if(prect.Y + my > prect.Bottom - GRIDSIZE) {
					prect.Y = prect.Bottom - GRIDSIZE;
					prect.Height = GRIDSIZE;
				}
				else {
					prect.Y += my;
					prect.Height -= my;
				}
			}
			else if((navipos & NaviPosition.Bottom) != 0) {
				// bottom
				prect.Height += my;
				if(prect.Height < GRIDSIZE) {
					prect.Height = GRIDSIZE;
				}
			}

			// Shift makes the part square: a horizontal edge drag sets the height to the width,
			// and any other drag sets the width to the height.
			if((ModifierKeys & Keys.Shift) != 0) {
				if((navipos & NaviPosition.Left) != 0 || (navipos & NaviPosition.Right) != 0) {
					prect.Height = prect.Width;
				}
				else {
					prect.Width  = prect.Height;
				}
			}

			if(navipos == NaviPosition.All) {
				prect.Offset(mx, my);
			}
			p.partsrect = prect;
		}

		/// <summary>
		/// While captured and not drawing a rubber band, the selection follows each mouse step.
		/// With Shift, a corner drag becomes a plain left or right edge drag so MoveParts squares
		/// it from the width. Without capture, the hit test sets cstate, the cursor and navipos for
		/// the next press.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(Capture) {
				// mouse moving
				// selected parts are moved with mouse
				if(!rectanglemode) {
					if((ModifierKeys & Keys.Shift) != 0) {
						if(((navipos & NaviPosition.Left) != 0 && (navipos & NaviPosition.Top) != 0) ||
						   ((navipos & NaviPosition.Left) != 0 && (navipos & NaviPosition.Bottom) != 0)) {
							navipos = NaviPosition.Left;
						}
						else if(((navipos & NaviPosition.Right) != 0 && (navipos & NaviPosition.Top) != 0) ||
						        ((navipos & NaviPosition.Right) != 0 && (navipos & NaviPosition.Bottom) != 0)) {
							navipos = NaviPosition.Right;
						}
					}

					int mx = e.Location.X - startpos.X;
					int my = e.Location.Y - startpos.Y;

					foreach(PartsOnForm parts in partslist.SelectionList) {
						MoveParts(parts, mx, my);
					}

					startpos = e.Location;
				}

				// Repaints during a rubber band too, so OnPaint redraws it at the new mouse
				// position.
				Invalidate();
			}
			else {
				PartsStatus nst = partslist.GetPartsState(e.Location);
				cstate = nst;

				switch(nst.type) {
				case PartsStateType.Parts:
					navipos = NaviPosition.All;
					Cursor = Cursors.SizeAll;
					break;
				case PartsStateType.PartsSize:
					// sizing cursor
					UpdatePartsCursor(nst.index);
					break;
				default:
					navipos = NaviPosition.None;
					Cursor = Cursors.Default;
					break;
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// A drag is committed to history. A rubber band with the pointer tool selects every part
		/// it touches. With another tool it creates that part in the band if the band has size,
		/// except that FloatPanel, Screen and GroupPanel parts are not created inside a button page
		/// or float page.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(Capture) {
				// mouse moving
				// selected parts are moved with mouse
				if(!rectanglemode) {
					// notify to history
					partslist.UpdateHistory();
				}
				else {
					Point ep = e.Location;

					int rx = Math.Min(startpos.X, ep.X);
					int ry = Math.Min(startpos.Y, ep.Y);
					int rw = Math.Abs(startpos.X - ep.X);
					int rh = Math.Abs(startpos.Y - ep.Y);
					Rectangle rect = new Rectangle(rx, ry, rw, rh);

					if(mform.SelectedParts == PartsType.Pointer) {
						partslist.ResetSelection();
						foreach(PartsOnForm parts in partslist) {
							if(parts.Rectangle.IntersectsWith(rect)) {
								partslist.AddSelection(parts);
							}
						}
					}
					else if(rw > 0 && rh > 0) {
						bool change = true;

						if(current_parts is ButtonPage || current_parts is FloatPage) {
							PartsType partstype = mform.SelectedParts;
							if(partstype == PartsType.FloatPanel ||
							   partstype == PartsType.Screen ||
							   partstype == PartsType.GroupPanel) {
								change = false;
							}
						}

						if(change) {
							PartsBase np = partslist.AppendParts(mform.SelectedParts, rect);
							ChangeSelectedParts(np);
						}
					}

					rectanglemode = false;
				}

				// The grid is then updated the same way OnGotFocus does it.
				Capture = false;
				switch(partslist.SelectedCount) {
				case 0:
					AttachClass(current_parts);
					break;
				case 1:
					AttachClass(partslist.OnlySelectedParts);
					break;
				default:
					// multiple items selected
					AttachClass(null);
					break;
				}
				mform.UpdateMenu(partslist);
				Invalidate();
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Maps a hit-test handle index to edges and a cursor: 0 to 3 are the corners top-left,
		/// top-right, bottom-left and bottom-right, and 4 to 7 are the top, left, right and bottom
		/// edges. Any other index changes nothing.
		/// </summary>
		void UpdatePartsCursor(int index)
		{
			switch (index)
			{
			case 0:
				navipos = NaviPosition.Top | NaviPosition.Left;
				Cursor = Cursors.SizeNWSE;
				break;
			case 1:
				navipos = NaviPosition.Top | NaviPosition.Right;
				Cursor = Cursors.SizeNESW;
				break;
			case 2:
				navipos = NaviPosition.Left | NaviPosition.Bottom;
				Cursor = Cursors.SizeNESW;
				break;
			case 3:
				navipos = NaviPosition.Right | NaviPosition.Bottom;
				Cursor = Cursors.SizeNWSE;
				break;
			case 4:
				navipos = NaviPosition.Top;
				Cursor = Cursors.SizeNS;
				break;
			case 5:
				navipos = NaviPosition.Left;
				Cursor = Cursors.SizeWE;
				break;
			case 6:
				navipos = NaviPosition.Right;
				Cursor = Cursors.SizeWE;
				break;
			case 7:
				navipos = NaviPosition.Bottom;
				Cursor = Cursors.SizeNS;
				break;
			}
		}

		/// <summary>
		/// Checks the eight handle rectangles in order; the first one holding the point wins.
		/// </summary>
		void UpdatePartsCursor(Rectangle prc, Point cpos)
		{
			for(int i=0; i<8; i++) {
				if(PartsOnForm.GetNaviRect(i, prc).Contains(cpos)) {
					UpdatePartsCursor(i);
					break;
				}
			}
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			// Only drags that carry a PartsType are accepted.
			if(e.Data.GetDataPresent(typeof(PartsType))) {
				e.Effect = DragDropEffects.Move;
			}
			else {
				e.Effect = DragDropEffects.None;
			}
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			if(e.Data.GetDataPresent(typeof(PartsType))) {
				// Drop coordinates are in screen space; the new part is 100×50 with its corner at
				// the drop point.
				Point clpos = this.PointToClient(new Point(e.X, e.Y));
				Rectangle partsrect = new Rectangle(clpos.X, clpos.Y, 100, 50);

				PartsBase np = partslist.AppendParts((PartsType)e.Data.GetData(typeof(PartsType)), partsrect);

				ChangeSelectedParts(np);
				AttachClass(np);
				mform.UpdateMenu(partslist);
				Refresh();
			}
			base.OnDragDrop(e);
		}
		#endregion
	}
}
