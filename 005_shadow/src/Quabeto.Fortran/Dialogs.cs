/*
 * Builds and shows a modal WinForms error window. It holds a large title, the exception type, the
 * message, a read-only box with the filtered stack trace, and an Exit button. The title depends on
 * whether the type name starts with "Quabeto". Controls are stacked downward from a running y
 * offset, and the form's final height is set from that offset once all controls are placed. After
 * the dialog closes, the form and the two fonts created here are disposed.
 */
namespace Quabeto.Fortran
{
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System;

public sealed class Dialogs
{
public static void DisplayErrorReport(String exception_type, String message, String stacktrace)
{
	String title;
	if (exception_type.StartsWith("Quabeto", StringComparison.Ordinal))
		title = "Ftn95 Exception";
	else
		title = "Common Language Runtime Exception";
	String shown_message = "";
	// A message starting with a digit gets an "Error " prefix, so "2001 bad unit" is shown as
	// "Error 2001 bad unit".
	if (message.Length > 0 && message[0] >= '0' && message[0] <= '9')
		shown_message = "Error ";
	shown_message += message;

	Form form = new Form();
	form.SuspendLayout();
	form.AutoScaleBaseSize = new Size(6, 15);
	form.ClientSize = new Size(500, 400);
	form.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

	// Each control is placed at top, and top then advances by that control's height plus a gap:
	// title at 16, type at 66, message at 98, trace box at 130, button at 314.
	Int32 top = 16;

	// Error Message.
	Label label = new Label();
	label.Location = new Point(20, top);
	label.Font = new Font(label.Font.FontFamily, label.Font.Size*2, label.Font.Style);
	label.Text = title;
	label.Size = new Size(1024, 36);
	form.Controls.Add(label);
	top += label.Size.Height+14;

	label = new Label();
	label.Location = new Point(20, top);
	label.Text = exception_type;
	label.Size = new Size(1024, 18);
	form.Controls.Add(label);
	top += label.Size.Height+14;

	label = new Label();
	label.Location = new Point(20, top);
	label.Text = shown_message;
	label.Size = new Size(1024, 18);
	form.Controls.Add(label);
	top += label.Size.Height+14;

	// stacktrace...
	TextBox box = new TextBox();
	box.Location = new Point(20, top);
	box.Multiline = true;
	box.ScrollBars = ScrollBars.Both;
	box.SelectionLength = 0; 
	box.ReadOnly = true;
	box.AutoSize = false;
	box.WordWrap = false;
	box.Size = new Size(form.ClientSize.Width-40, 168);
	box.Anchor = System.Windows.Forms.AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;

	form.Controls.Add(box);
	top += box.Size.Height+16;

	String remaining = stacktrace;
	String trace = stacktrace;
	Int32 pos = 0;

	ArrayList lines = new ArrayList();
	
	// Splits on '\n'. After the last newline the loop runs once more with pos = -1, so the final
	// segment, or the whole trace if it has no newline, is still kept.
	while (pos != -1)
	{
		pos = remaining.IndexOf('\n');
		if (pos != -1)
		{
			trace = remaining.Substring(0, pos); 
			remaining = remaining.Substring(pos+1);
		}
		else
			trace = remaining;
		// Lines mentioning the runtime library are dropped. For the others, the text from the
		// first '(' through the first ')' is cut out.
		if (trace.IndexOf("Quabeto.Fortran.RTLibrary") == -1)
		{
			Int32 bpos = trace.IndexOf('(');
			if (bpos != -1)
			{
				Int32 epos = trace.IndexOf(')');
				if (epos != -1)
					trace = trace.Substring(0, bpos) + trace.Substring(epos+1);
			}
			lines.Add(trace);
		}
	}
	
	box.Lines = (String[]) lines.ToArray(typeof(String));
	box.Select(0,0);

	// Exit button...
	Button button = new Button();
	// Centred using the button's default width, read before it is added.
	button.Location = new Point(
		form.ClientSize.Width/2 - (button.Size.Width) /2 ,
		top);
	button.Text = "Exit";
	button.DialogResult = DialogResult.OK;
	button.Anchor = AnchorStyles.Bottom;

	form.Controls.Add(button);
	button.Select();

	top += button.Size.Height;

	// Window settings...
	form.Text = title;
	form.MaximizeBox = false;
	form.MinimizeBox = false;
	form.StartPosition = FormStartPosition.CenterScreen;
	form.AcceptButton = button;
	// Shrinks the height to fit the stacked controls plus a 16-pixel margin. MinimumSize stops the
	// window from being made smaller, and the anchors let the trace box grow when it is enlarged.
	form.ClientSize = new Size(form.ClientSize.Width, top + 16);
	form.MinimumSize = form.Size;
	
	form.ResumeLayout(false);
	
	// Display the window - we don't need the result.
	form.ShowDialog();
	Font title_font = form.Controls[0].Font, form_font = form.Font;
	form.Dispose();
	title_font.Dispose();
	form_font.Dispose();
}
}}
