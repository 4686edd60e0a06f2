/*
 * Small input panels that each turn their child controls into a command-argument string through a
 * read-only Value property. Each panel builds its controls in the constructor and places them
 * again in OnSizeChanged whenever it is resized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Studio
{
	/// <summary>
	/// グループ情報を入力する
	/// </summary>
	public class GroupPanel : Panel
	{
		ComboBox type;
		NumericUpDown id;
		NumericUpDown val;

		/// <summary>
		/// 初期化
		/// </summary>
		public GroupPanel()
		{
			type = new ComboBox();
			type.DropDownStyle = ComboBoxStyle.DropDownList;
			type.Items.Add (PageType.Page);
			type.Items.Add (PageType.Prev);
			type.Items.Add (PageType.Next);
			type.SelectedIndex = 0;
			Controls.Add(type);

			id = new NumericUpDown();
			id.TextAlign = HorizontalAlignment.Right;
			id.Minimum = 1;
			id.Maximum = 255;
			id.Value = 1;
			Controls.Add(id);

			val = new NumericUpDown();
			val.TextAlign = HorizontalAlignment.Right;
			val.Minimum = 1;
			val.Maximum = 10;
			val.Value = 1;
			Controls.Add(val);
		}

		/// <summary>
		/// サイズ変更時に要素の位置を調整
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Fixed widths that take up 161 pixels in total whatever the panel width is; only the
			// height follows the panel.
			id.Bounds = new Rectangle(0, 0, 50, Height);
			type.Bounds = new Rectangle(51, 0, 60, Height);
			val.Bounds = new Rectangle(111, 0, 50, Height);
		}

		/// <summary>
		/// 入力されている値を取得する
		/// </summary>
		public string Value
		{
			get
			{
				string cmd = id.Value.ToString("g") + " ";
				// The prefix depends on the item order set in the constructor: index 1 (Prev) adds
				// "-", index 2 (Next) adds "+", and Page adds nothing. For example, id 3, Prev and
				// value 2 give "3 -2".
				if (type.SelectedIndex == 1)
					cmd += "-";
				else if (type.SelectedIndex == 2)
					cmd += "+";
				cmd += val.Value.ToString("g");
				return cmd;
			}
		}
	}

	/// <summary>
	/// 有効無効フラグを入力する
	/// </summary>
	public class EnablePanel : Panel
	{
		CheckBox chk;
		NumericUpDown num;

		/// <summary>
		/// 初期化
		/// </summary>
		public EnablePanel()
		{
			chk = new CheckBox();
			chk.Text = "Enabled";
			chk.CheckAlign = ContentAlignment.MiddleRight;
			chk.TextAlign = ContentAlignment.MiddleRight;
			Controls.Add(chk);

			num = new NumericUpDown();
			num.TextAlign = HorizontalAlignment.Right;
			num.Minimum = 1;
			num.Maximum = 255;
			num.Value = 1;
			Controls.Add(num);
		}

		/// <summary>
		/// サイズ変更時に要素の位置を調整
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// The number box takes everything except the right-hand 60 pixels, and the check box
			// sits just past it. For example, a width of 200 gives a 140-pixel box and puts the
			// check box at x = 141.
			num.Bounds = new Rectangle(0, 0, Width - 60, Height);
			chk.Bounds = new Rectangle(num.Right + 1, 0, 60, Height);
		}

		/// <summary>
		/// 入力されている値を取得する
		/// </summary>
		public string Value
		{
			get
			{
				// Produces, for example, "5 enable" or "5 disable".
				return num.Value.ToString("g") + (chk.Checked ? " enable" : " disable");
			}
		}
	}

	/// <summary>
	/// コマンド文字列を入力する
	/// </summary>
	public class CommandPanel : Panel
	{
		TextBox txt;

		/// <summary>
		/// 初期化
		/// </summary>
		public CommandPanel()
		{
			txt = new TextBox();
			// Limits the text to 1024 characters; Value returns it unchanged.
			txt.MaxLength = 1024;
			Controls.Add(txt);
		}

		/// <summary>
		/// サイズ変更時に要素の位置を調整
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			txt.Bounds = new Rectangle(0, 0, Width, Height);
		}

		/// <summary>
		/// 入力されている値を取得する
		/// </summary>
		public string Value
		{
			get
			{
				return txt.Text;
			}
		}
	}
}
