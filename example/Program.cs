/*
 * Builds a small window that shows the DaldelorTools handlers at work: a whole-number box kept
 * within 0 to 100, a decimal box kept within 0.0 to 10.0, a COM port list and a button that saves
 * a picture of the window.
 */
using System;
using System.Windows.Forms;
using Daldelor.Tools;

namespace Daldelor.Tools.Example
{
    /// <summary>
    /// A form that wires the TextBox filters, fills a ComboBox with COM ports and saves its own picture.
    /// </summary>
    public class ExampleForm : Form
    {
        public ExampleForm()
        {
            Text = "Daldelor.Tools example";
            Width = 320;
            Height = 220;

            // The Tag holds the "min,max" pair that the range handlers read when the box loses
            // focus.
            TextBox whole = new TextBox { Left = 120, Top = 10, Tag = "0,100" };
            whole.KeyPress += DaldelorTools.INT_KeyPress;
            whole.Leave += DaldelorTools.RangeInt_Leave;

            TextBox fraction = new TextBox { Left = 120, Top = 40, Tag = "0,10" };
            fraction.KeyPress += DaldelorTools.Float_KeyPress;
            // KeyUp corrects a finished number while typing, and Leave then clamps whatever is
            // left.
            fraction.KeyUp += DaldelorTools.Float_KeyUp;
            fraction.Leave += DaldelorTools.RangeFloat_Leave;

            ComboBox ports = new ComboBox { Left = 120, Top = 70, DropDownStyle = ComboBoxStyle.DropDownList };
            DaldelorTools.ComboAddPort(ports);

            Button save = new Button { Left = 120, Top = 110, Width = 120, Text = "Save picture" };
            // SaveFormPicture is an instance method, so each click makes a new DaldelorTools and
            // passes this form.
            save.Click += (sender, e) => new DaldelorTools().SaveFormPicture(this);

            Controls.AddRange(new Control[]
            {
                new Label { Left = 10, Top = 13, Text = "0 to 100" }, whole,
                new Label { Left = 10, Top = 43, Text = "0.0 to 10.0" }, fraction,
                new Label { Left = 10, Top = 73, Text = "COM port" }, ports, save
            });
            // Runs after AddRange, because it walks the form's Controls and selects the first item
            // of each filled ComboBox, here the first port.
            DaldelorTools.setComboOBJ(Controls);
        }

        /// <summary>
        /// Windows Forms and its common dialogs need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
