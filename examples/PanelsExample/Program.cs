using System;
using System.Windows.Forms;
using Studio;

// Builds each input panel of PartsPanel.cs, sets its inputs and prints the command text.
static class Program
{
	static void Main()
	{
		GroupPanel group = new GroupPanel();
		((NumericUpDown)group.Controls[1]).Value = 3;
		((ComboBox)group.Controls[0]).SelectedItem = PageType.Next;
		((NumericUpDown)group.Controls[2]).Value = 2;
		Console.WriteLine("GroupPanel:   " + group.Value);

		EnablePanel enable = new EnablePanel();
		((NumericUpDown)enable.Controls[1]).Value = 5;
		((CheckBox)enable.Controls[0]).Checked = true;
		Console.WriteLine("EnablePanel:  " + enable.Value);

		CommandPanel command = new CommandPanel();
		command.Controls[0].Text = "open notepad";
		Console.WriteLine("CommandPanel: " + command.Value);
	}
}
