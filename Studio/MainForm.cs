using System;
using System.Drawing;
using System.Windows.Forms;

namespace Studio
{
	/// <summary>
	/// メインウィンドウ（ツールバー、ツールボックス、パーツボックス、プロパティグリッド）
	/// </summary>
	public class MainForm : Form
	{
		// ツールバー
		internal ToolStripButton tsOpen, tsSave, tsSaveAs, tsExRes;
		internal ToolStripButton tsUndo, tsRedo, tsCut, tsCopy, tsPaste, tsDelete;
		internal ToolStripButton tsLeft, tsHCenter, tsRight, tsTop, tsVCenter, tsBottom;
		internal ToolStripButton tsWidth, tsHeight, tsBoth, tsBorder, tsBack;
		internal ToolStripComboBox tsPage;

		// コンテキストメニュー
		internal ContextMenuStrip cmenu;
		internal ToolStripMenuItem cmUndo, cmRedo, cmCut, cmCopy, cmPaste, cmDelete;
		internal ToolStripMenuItem cmLeft, cmHCenter, cmRight, cmTop, cmVCenter, cmBottom;
		internal ToolStripMenuItem cmWidth, cmHeight, cmBoth, cmSendBack;

		internal ToolStrip toolbox;			// パーツの種類のツールボックス
		internal PartsBox partsbox;			// 編集中のフォーム
		internal PropertyGrid pgrid;		// プロパティ
		PartsType selparts = PartsType.Pointer;
		Point dragstart;

		/// <summary>
		/// 選択中のツール（Pointer は選択ツール）
		/// </summary>
		public PartsType SelectedParts { get { return selparts; } }

		public MainForm()
		{
			Text = "Studio";
			ClientSize = new Size(1100, 700);

			ToolStrip ts = new ToolStrip();
			tsOpen = AddButton(ts, "Open");
			tsSave = AddButton(ts, "Save");
			tsSaveAs = AddButton(ts, "Save As");
			tsExRes = AddButton(ts, "Export Images");
			ts.Items.Add(new ToolStripSeparator());
			tsUndo = AddButton(ts, "Undo");
			tsRedo = AddButton(ts, "Redo");
			tsCut = AddButton(ts, "Cut");
			tsCopy = AddButton(ts, "Copy");
			tsPaste = AddButton(ts, "Paste");
			tsDelete = AddButton(ts, "Delete");
			ToolStrip ts2 = new ToolStrip();
			tsLeft = AddButton(ts2, "Left");
			tsHCenter = AddButton(ts2, "Center");
			tsRight = AddButton(ts2, "Right");
			tsTop = AddButton(ts2, "Top");
			tsVCenter = AddButton(ts2, "Middle");
			tsBottom = AddButton(ts2, "Bottom");
			ts2.Items.Add(new ToolStripSeparator());
			tsWidth = AddButton(ts2, "Same Width");
			tsHeight = AddButton(ts2, "Same Height");
			tsBoth = AddButton(ts2, "Same Size");
			ts2.Items.Add(new ToolStripSeparator());
			tsBorder = AddButton(ts2, "Border");
			tsBorder.CheckOnClick = true;
			tsBorder.Checked = true;
			tsPage = new ToolStripComboBox();
			tsPage.DropDownStyle = ComboBoxStyle.DropDownList;
			for (int i = 1; i <= 10; i++)
				tsPage.Items.Add("Page " + i);
			tsPage.Enabled = false;
			ts2.Items.Add(tsPage);
			tsBack = AddButton(ts2, "Back");
			tsBack.Enabled = false;

			cmenu = new ContextMenuStrip();
			cmUndo = AddItem("Undo");
			cmRedo = AddItem("Redo");
			cmenu.Items.Add(new ToolStripSeparator());
			cmCut = AddItem("Cut");
			cmCopy = AddItem("Copy");
			cmPaste = AddItem("Paste");
			cmDelete = AddItem("Delete");
			cmenu.Items.Add(new ToolStripSeparator());
			cmLeft = AddItem("Align Left");
			cmHCenter = AddItem("Align Center");
			cmRight = AddItem("Align Right");
			cmTop = AddItem("Align Top");
			cmVCenter = AddItem("Align Middle");
			cmBottom = AddItem("Align Bottom");
			cmWidth = AddItem("Same Width");
			cmHeight = AddItem("Same Height");
			cmBoth = AddItem("Same Size");
			cmenu.Items.Add(new ToolStripSeparator());
			cmSendBack = AddItem("Send to Back");

			toolbox = new ToolStrip();
			toolbox.Dock = DockStyle.Left;
			toolbox.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
			foreach (PartsType t in new PartsType[] { PartsType.Pointer, PartsType.Button, PartsType.Stick, PartsType.Keyboard,
				PartsType.TouchPad, PartsType.Screen, PartsType.GroupPanel, PartsType.FloatPanel })
			{
				ToolStripButton b = new ToolStripButton(t.ToString(), PartsBase.GetPartsIcon(t));
				b.TextImageRelation = TextImageRelation.ImageAboveText;
				b.Tag = t;
				b.Checked = t == PartsType.Pointer;
				b.Click += OnClickTool;
				b.MouseDown += OnToolMouseDown;
				b.MouseMove += OnToolMouseMove;
				toolbox.Items.Add(b);
			}

			pgrid = new PropertyGrid();
			pgrid.Dock = DockStyle.Right;
			pgrid.Width = 280;
			pgrid.PropertyValueChanged += OnPropertyValueChanged;

			partsbox = new PartsBox();
			partsbox.AllowDrop = true;
			partsbox.pgrid = pgrid;
			partsbox.AttachForm(this);
			pgrid.SelectedObject = partsbox.formparts;

			Panel area = new Panel();
			area.Dock = DockStyle.Fill;
			area.AutoScroll = true;
			area.Controls.Add(partsbox);

			Controls.Add(area);
			Controls.Add(pgrid);
			Controls.Add(toolbox);
			Controls.Add(ts2);
			Controls.Add(ts);

			UpdateMenu(partsbox.partslist);
		}

		ToolStripButton AddButton(ToolStrip ts, string text)
		{
			ToolStripButton b = new ToolStripButton(text);
			ts.Items.Add(b);
			return b;
		}

		ToolStripMenuItem AddItem(string text)
		{
			ToolStripMenuItem m = new ToolStripMenuItem(text);
			cmenu.Items.Add(m);
			return m;
		}

		/// <summary>
		/// 選択状態と履歴に合わせてメニューを更新する
		/// </summary>
		public void UpdateMenu(PartsList pl)
		{
			tsUndo.Enabled = cmUndo.Enabled = pl.CanUndo;
			tsRedo.Enabled = cmRedo.Enabled = pl.CanRedo;
			foreach (ToolStripItem i in new ToolStripItem[] { tsCut, tsCopy, tsDelete, cmCut, cmCopy, cmDelete, cmSendBack,
				tsLeft, tsHCenter, tsRight, tsTop, tsVCenter, tsBottom, cmLeft, cmHCenter, cmRight, cmTop, cmVCenter, cmBottom })
				i.Enabled = pl.SelectedCount > 0;
			foreach (ToolStripItem i in new ToolStripItem[] { tsWidth, tsHeight, tsBoth, cmWidth, cmHeight, cmBoth })
				i.Enabled = pl.SelectedCount > 1;
		}

		void OnClickTool(object sender, EventArgs e)
		{
			foreach (ToolStripButton b in toolbox.Items)
				b.Checked = b == sender;
			selparts = (PartsType)((ToolStripItem)sender).Tag;
		}

		void OnToolMouseDown(object sender, MouseEventArgs e)
		{
			dragstart = e.Location;
		}

		/// <summary>
		/// ツールをパーツボックスにドラッグするとパーツを置く
		/// </summary>
		void OnToolMouseMove(object sender, MouseEventArgs e)
		{
			PartsType t = (PartsType)((ToolStripItem)sender).Tag;
			Size d = SystemInformation.DragSize;
			if (e.Button == MouseButtons.Left && t != PartsType.Pointer &&
				(Math.Abs(e.X - dragstart.X) > d.Width || Math.Abs(e.Y - dragstart.Y) > d.Height))
				toolbox.DoDragDrop(t, DragDropEffects.Move);
		}

		void OnPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			partsbox.partslist.UpdateHistory();
			UpdateMenu(partsbox.partslist);
			partsbox.Refresh();
		}
	}
}
