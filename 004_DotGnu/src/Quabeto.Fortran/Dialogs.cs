using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace Quabeto.Fortran
{

    /// <summary>
    /// simple dialogs routines
    /// </summary>
	public sealed class Dialogs
	{
        public static void DisplayErrorReport(string exception_type,string message,string stacktrace)
        {
            string header;
            if (exception_type.Substring(0,7) == "Quabeto")
                header="Ftn95 Exception"; else header="Common Language Runtime Exception";

            string shown_message="";
            if (message.Length > 0 && message[0] >= '0' && message[0] <= '9')
                shown_message="Error ";

            shown_message += message;

            Form f=new Form();

            f.SuspendLayout();
            f.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            f.ClientSize = new System.Drawing.Size(500,400);
            f.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

            int top = 16;

            Label l= new Label();
            l.Location = new System.Drawing.Point(20,top);
            l.Font = new System.Drawing.Font(l.Font.FontFamily,l.Font.Size*2.0f,l.Font.Style);
            l.Text = header;
            l.Size = new System.Drawing.Size(1024,36);
            f.Controls.Add(l);
            top += l.Size.Height+14;

            l = new Label();
            l.Location = new System.Drawing.Point(20,top);
            l.Text = exception_type;
            l.Size = new System.Drawing.Size(1024,18);
            f.Controls.Add(l);
            top += l.Size.Height+14;

            l = new Label();
            l.Location = new System.Drawing.Point(20,top);
            l.Text = shown_message;
            l.Size = new System.Drawing.Size(1024,18);
            f.Controls.Add(l);
            top += l.Size.Height+14;

            TextBox t=new TextBox();
            t.Location = new System.Drawing.Point(20,top);
            t.Multiline = true;
            t.ScrollBars = ScrollBars.Both;
            t.SelectionLength = 0;
            t.ReadOnly = true;
            t.AutoSize = false;
            t.WordWrap = false;
            t.Size = new Size(f.ClientSize.Width-40,168);
            t.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            f.Controls.Add(t);
            top += t.Size.Height+16;

            string traceline = stacktrace;

            string rest = stacktrace;
            int i = 0;
            ArrayList al = new ArrayList();

            while ( i != -1 )
            {
                i = rest.IndexOf('\n');
                if ( i != -1 ) 
                {
                    traceline = rest.Substring(0,i);
                    rest = rest.Substring(i+1);
                } else traceline = rest;

#if !MSC_VER
                if (traceline.IndexOf("Quabeto.Fortran.RTLibrary") != -1) 
                {
                    // Ignore this line for MONO because Mono doesn't expose function
                    // parameter information in the StackTrace, and we don't need it anyway
                    continue;
                }
#endif

                int p1 = traceline.IndexOf('(');
                if ( p1 != -1 ) 
                {
                    int p2 = traceline.IndexOf(')');
                    if ( p2 != -1 ) traceline = traceline.Substring(0,p1) + traceline.Substring(p2+1);
                }
                al.Add(traceline);
            }
            t.Lines = (string[])al.ToArray(typeof(string));
            t.Select(0,0);

            Button b = new Button();
            b.Location = new System.Drawing.Point(f.ClientSize.Width/2 - b.Size.Width/2,top);
            b.Text = "Exit";
            b.DialogResult = DialogResult.OK;
            b.Anchor = AnchorStyles.Bottom;
            f.Controls.Add(b);
            b.Select();
            top += b.Size.Height;

            f.Text = header;
            f.MaximizeBox = false;
            f.MinimizeBox = false;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.AcceptButton = b;
            f.ClientSize = new Size(f.ClientSize.Width,top+16);
            f.MinimumSize = f.Size;
            f.ResumeLayout(false);
            f.ShowDialog();
            f.Controls[0].Font.Dispose();
            f.Font.Dispose();
            f.Dispose();
        }

	}

}
