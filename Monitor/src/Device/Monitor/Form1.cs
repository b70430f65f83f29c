/*
 * An empty 800 by 450 window form; Dispose releases the component container before the base form.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace NortaRix.Device.Monitor;

public class Form1 : Form
{
	private IContainer? components;

	public Form1()
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(800, 450);
		Text = "Form1";
	}
}
