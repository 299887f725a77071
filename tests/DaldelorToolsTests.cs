/*
 * xUnit tests of the DaldelorTools profile, date, console, control-filling, colour, dialog and
 * TextBox helpers. xUnit makes a new instance for each test, so each test gets its own profile
 * folder and the invariant culture, and Dispose deletes that folder afterwards. Dialogs are
 * answered by Answer, whose timer keeps firing inside a modal dialog's message loop and clicks a
 * chosen button. Press and Leave call a handler directly with a fresh TextBox and hand back what
 * the handler changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Daldelor.Tools;
using Xunit;

// The tests open forms and dialogs, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldelor.Tools.Tests
{
    /// <summary>
    /// Tests of the DaldelorTools helpers and TextBox handlers, run on an X display.
    /// </summary>
    public class DaldelorToolsTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps folders from different test instances apart.
        /// </summary>
        private readonly string profileFolder = Path.Combine(Path.GetTempPath(), "daldelor-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points the profile stand-in at a new folder, so every test starts with an empty win.ini.
        /// </summary>
        public DaldelorToolsTests()
        {
            Directory.CreateDirectory(profileFolder);
            Environment.SetEnvironmentVariable("WINDIR", profileFolder);
            // Expected texts such as "10.0" use '.', which holds only under the invariant culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // Deleting the folder recursively removes the profile file and any pictures the tests
            // saved.
            Directory.Delete(profileFolder, true);
        }

        /// <summary>
        /// Runs the action and presses the button that choose gives of each dialog that opens
        /// meanwhile; returns how many dialogs opened.
        /// </summary>
        private static int Answer(Func<Form, IButtonControl> choose, Action action)
        {
            // Forms that were already open, such as the shown form in the picture test, are left
            // out so they are never clicked.
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            HashSet<Form> dialogs = new HashSet<Form>();
            // The timer ticks on the UI thread, and a modal dialog runs its own message loop, so
            // ticks still arrive while action is blocked in ShowDialog.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The list is copied with ToArray, because clicking a button closes the form
                    // and changes OpenForms while it is being walked.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Except(before).ToArray())
                    {
                        // A dialog that is still open on a later tick is counted once, because the
                        // set ignores the duplicate.
                        dialogs.Add(dialog);
                        choose(dialog).PerformClick();
                    }
                };
                timer.Start();
                action();
            }
            // If action opens no dialog, this returns 0 and no button is clicked.
            return dialogs.Count;
        }

        private static KeyPressEventArgs Press(KeyPressEventHandler handler, string text, char key)
        {
            KeyPressEventArgs e = new KeyPressEventArgs(key);
            // The handler gets the new TextBox as sender, so filters that look at the existing
            // text see the given text.
            handler(new TextBox { Text = text }, e);
            // The args are returned so the caller can check Handled and also KeyChar, which some
            // filters clear instead.
            return e;
        }

        private static string Leave(EventHandler handler, string tag, string text)
        {
            // The Tag uses the same "min,max" form as the example window.
            TextBox box = new TextBox { Tag = tag, Text = text };
            handler(box, EventArgs.Empty);
            return box.Text;
        }

        [Fact]
        public void ProfileValuesReadBackWhatWasWritten()
        {
            Assert.True(DaldelorTools.WriteStringToINI("Setup", "Port", "COM3"));
            Assert.True(DaldelorTools.WriteStringToINI("Run", "User", "daldelor"));
            // Writing the same key again replaces the value "COM3" with "COM4".
            Assert.True(DaldelorTools.WriteStringToINI("Setup", "Port", "COM4"));
            Assert.Equal("COM4", DaldelorTools.GetStringFromINI("Setup", "Port"));
            // Section and key are looked up without regard to case.
            Assert.Equal("daldelor", DaldelorTools.GetStringFromINI("run", "USER"));
            // A missing key or a missing section both read back as an empty string.
            Assert.Equal("", DaldelorTools.GetStringFromINI("Setup", "Missing"));
            Assert.Equal("", DaldelorTools.GetStringFromINI("Missing", "Port"));
        }

        [Fact]
        public void ProfileValueReadsBackCutTo255Characters()
        {
            DaldelorTools.WriteStringToINI("Setup", "Long", new string('x', 300));
            // A 300-character value reads back as its first 255 characters.
            Assert.Equal(new string('x', 255), DaldelorTools.GetStringFromINI("Setup", "Long"));
        }

        [Fact]
        public void CheckDateInsideTheWindowRecordsTheRun()
        {
            string start = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            string end = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            // The recorded stamp keeps only whole seconds, so the lower bound is set one second
            // back.
            DateTime before = DateTime.Now.AddSeconds(-1);
            DaldelorTools.CheckDate("Run", "First", start, end);
            // The "Earlier" key already holds an old stamp, while "First" has none, so both a new
            // entry and an overwrite are covered.
            DaldelorTools.WriteStringToINI("Run", "Earlier", "2020-01-01 00:00:00");
            DaldelorTools.CheckDate("Run", "Earlier", start, end);
            foreach (string key in new[] { "First", "Earlier" })
            {
                DateTime recorded = DateTime.ParseExact(DaldelorTools.GetStringFromINI("Run", key), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.InRange(recorded, before, DateTime.Now);
            }
        }

        [Fact]
        public void CheckDateLimitIncludesBothLimits()
        {
            Assert.True(DaldelorTools.CheckDateLimit(new DateTime(2026, 1, 1), "2026-01-01", "2026-12-31"));
            Assert.True(DaldelorTools.CheckDateLimit(new DateTime(2026, 12, 31), "2026-01-01", "2026-12-31"));
            // One second after midnight on the end date already fails, so the end limit is the
            // start of that day and not its end.
            Assert.False(DaldelorTools.CheckDateLimit(new DateTime(2026, 12, 31, 0, 0, 1), "2026-01-01", "2026-12-31"));
            Assert.False(DaldelorTools.CheckDateLimit(new DateTime(2025, 12, 31, 23, 59, 59), "2026-01-01", "2026-12-31"));
        }

        [Fact]
        public void ConsoleReportsFrameTheFunctionAndMessage()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured in a StringWriter, and the finally block puts the real
            // writer back even if a call throws.
            Console.SetOut(output);
            try
            {
                DaldelorTools.PrintCatchErr("Open", "file missing");
                DaldelorTools.PrintMsg("Save", "done");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The message frame's closing banner has one more "= " than the error frame's, and the
            // last empty element comes from the final newline.
            Assert.Equal(new[]
            {
                "= = = = = Error = = = = =", "Open", "file missing", "= = = = = End = = = = = =",
                "= = = = = Message = = = = =", "Save", "done", "= = = = = = End = = = = = =", ""
            }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void SetComboOBJSelectsTheFirstItemInsideContainers()
        {
            ComboBox nested = new ComboBox();
            nested.Items.AddRange(new object[] { "a", "b" });
            ComboBox top = new ComboBox();
            top.Items.Add("c");
            ComboBox empty = new ComboBox();
            GroupBox group = new GroupBox();
            group.Controls.Add(nested);
            Panel panel = new Panel();
            panel.Controls.Add(group);
            TabPage page = new TabPage();
            page.Controls.Add(panel);
            TabControl tabs = new TabControl();
            tabs.TabPages.Add(page);
            using (Form form = new Form())
            {
                form.Controls.AddRange(new Control[] { tabs, top, empty });
                // The nested combo sits inside a GroupBox, a Panel, a TabPage and a TabControl, so
                // the walk must go down through every container.
                DaldelorTools.setComboOBJ(form.Controls);
            }
            Assert.Equal(0, nested.SelectedIndex);
            Assert.Equal(0, top.SelectedIndex);
            // A combo with no items stays at -1.
            Assert.Equal(-1, empty.SelectedIndex);
        }

        [Fact]
        public void PortListsHoldOnlyComPortsInNumericOrder()
        {
            ComboBox combo = new ComboBox();
            // The "old" entries must be gone after filling, so the lists are rebuilt and not
            // appended to.
            combo.Items.Add("old");
            ToolStripMenuItem menu = new ToolStripMenuItem();
            menu.DropDownItems.Add("old");
            DaldelorTools.ComboAddPort(combo);
            DaldelorTools.StripMenuAddPort(menu);
            List<string> ports = combo.Items.Cast<string>().ToList();
            // With no ports on the machine both lists are empty, and every assertion still passes.
            Assert.All(ports, port => Assert.Matches("^COM[0-9]+$", port));
            // The ports are sorted by number, so COM2 comes before COM10, which plain text order
            // would put first.
            Assert.Equal(ports.OrderBy(port => int.Parse(port.Substring(3))), ports);
            Assert.Equal(ports, menu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Fact]
        public void ColoursTurnIntoHexAndBack()
        {
            // The hex form is '#' followed by RGB in upper case, with no alpha.
            Assert.Equal("#12ABEF", DaldelorTools.ColorToHex(Color.FromArgb(0x12, 0xAB, 0xEF)));
            Color color = DaldelorTools.HexToColor("#12ABEF");
            Assert.Equal(new[] { 0x12, 0xAB, 0xEF }, new int[] { color.R, color.G, color.B });
        }

        [Fact]
        public void PickersReturnTheChosenPathAndEmptyOnCancel()
        {
            string chosen = Path.Combine(profileFolder, "chosen.txt");
            string saved = null, opened = null, folder = null;
            // The path is written into the dialog's focused control before the accept button is
            // pressed.
            Answer(dialog => { dialog.ActiveControl.Text = chosen; return dialog.AcceptButton; },
                () => saved = DaldelorTools.GetSavePath("Text (*.txt)|*.txt"));
            Answer(dialog => dialog.CancelButton, () => opened = DaldelorTools.GetOpenPath("Text (*.txt)|*.txt"));
            Answer(dialog => dialog.AcceptButton, () => folder = DaldelorTools.GetFolderPath());
            Assert.Equal(chosen, saved);
            Assert.Equal("", opened);
            // Accepting the folder dialog without a change is expected to give "C:\".
            Assert.Equal("C:\\", folder);
        }

        [Fact]
        public void KeyFiltersRefuseWhatTheTextBoxMayNotHold()
        {
            Assert.True(Press(DaldelorTools.NoKeyIn_KeyPress, "", '1').Handled);
            Assert.False(Press(DaldelorTools.LetterDigit_KeyPress, "", '~').Handled);
            Assert.False(Press(DaldelorTools.LetterDigit_KeyPress, "", '\b').Handled);
            // '~' and backspace pass, while the non-ASCII letter 'é' is refused.
            Assert.True(Press(DaldelorTools.LetterDigit_KeyPress, "", 'é').Handled);
            Assert.False(Press(DaldelorTools.INT_KeyPress, "", '7').Handled);
            Assert.False(Press(DaldelorTools.INT_KeyPress, "", '\b').Handled);
            // INT refuses '-', so negative numbers cannot be typed.
            Assert.True(Press(DaldelorTools.INT_KeyPress, "", '-').Handled);
        }

        [Fact]
        public void FloatKeyPressTakesOneSeparatorOfTheCurrentCulture()
        {
            foreach (KeyPressEventHandler handler in new KeyPressEventHandler[] { DaldelorTools.Float_KeyPress, DaldelorTools.Float_KeyPress_source })
            {
                // The culture is reset on each pass, because the previous handler's pass ended in
                // de-DE.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.False(Press(handler, "", '5').Handled);
                // 'e' is refused, so exponent forms cannot be typed.
                Assert.True(Press(handler, "", 'e').Handled);
                KeyPressEventArgs separator = Press(handler, "12", '.');
                Assert.False(separator.Handled);
                Assert.Equal('.', separator.KeyChar);
                Assert.True(Press(handler, "12", ',').Handled);
                // A separator on empty text, or a second separator, is dropped by setting KeyChar
                // to '\0' rather than by marking it Handled.
                Assert.Equal('\0', Press(handler, "", '.').KeyChar);
                Assert.Equal('\0', Press(handler, "1.2", '.').KeyChar);
                // Under de-DE the comma becomes the separator and '.' is refused.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.False(Press(handler, "12", ',').Handled);
                Assert.True(Press(handler, "12", '.').Handled);
            }
        }

        [Fact]
        public void NoChineseClearsCjkTextAfterAMessage()
        {
            TextBox box = new TextBox();
            box.TextChanged += DaldelorTools.NoChinese_TextChanged;
            // Plain ASCII opens no dialog and keeps its text.
            Assert.Equal(0, Answer(dialog => dialog.AcceptButton, () => box.Text = "Abc 1"));
            Assert.Equal("Abc 1", box.Text);
            // Text with CJK characters opens one message box and is then cleared.
            Assert.Equal(1, Answer(dialog => dialog.AcceptButton, () => box.Text = "ab中文"));
            Assert.Equal("", box.Text);
        }

        [Fact]
        public void FloatKeyUpCorrectsOnlyFinishedNumbers()
        {
            // With a "2,10" range, values below 2 and text ending in '.' are left alone while
            // typing, since more digits may still follow.
            foreach (string unfinished in new[] { "", "0", "1", "0.", "5." })
            {
                TextBox box = new TextBox { Tag = "2,10", Text = unfinished };
                DaldelorTools.Float_KeyUp(box, new KeyEventArgs(Keys.D0));
                Assert.Equal(unfinished, box.Text);
            }
            TextBox finished = new TextBox { Tag = "2,10", Text = "12" };
            DaldelorTools.Float_KeyUp(finished, new KeyEventArgs(Keys.D2));
            // "12" is above the maximum 10, so it is replaced by the maximum with one decimal.
            Assert.Equal("10.0", finished.Text);
        }

        [Fact]
        public void RangeLeaveClampsAndReformats()
        {
            // Values outside 0 to 100 go to the nearer limit, for example 150 to 100 and -5 to 0.
            Assert.Equal("100", Leave(DaldelorTools.RangeInt_Leave, "0,100", "150"));
            Assert.Equal("0", Leave(DaldelorTools.RangeInt_Leave, "0,100", "-5"));
            // "007" is parsed and written back as "7".
            Assert.Equal("7", Leave(DaldelorTools.RangeInt_Leave, "0,100", "007"));
            // Empty text becomes the minimum.
            Assert.Equal("0", Leave(DaldelorTools.RangeInt_Leave, "0,100", ""));
            Assert.Equal("10.0", Leave(DaldelorTools.RangeFloat_Leave, "0,10", "12.345"));
            Assert.Equal("0.0", Leave(DaldelorTools.RangeFloat_Leave, "0,10", "-1"));
            // Float values keep one decimal, so 3.14159 becomes "3.1" and 12.345 is clamped to
            // "10.0".
            Assert.Equal("3.1", Leave(DaldelorTools.RangeFloat_Leave, "0,10", "3.14159"));
            Assert.Equal("0.0", Leave(DaldelorTools.RangeFloat_Leave, "0,10", ""));
        }

        [Fact]
        public void SetNumericUpDownClampsToTheRange()
        {
            NumericUpDown nu = new NumericUpDown { Minimum = 1, Maximum = 10 };
            // Setting Value to 20 directly would throw ArgumentOutOfRangeException on a 1 to 10
            // control, so the helper must clamp it to 10 instead.
            DaldelorTools.SetNumericUpDown(nu, 20);
            Assert.Equal(10, nu.Value);
            DaldelorTools.SetNumericUpDown(nu, -5);
            Assert.Equal(1, nu.Value);
            DaldelorTools.SetNumericUpDown(nu, 7);
            Assert.Equal(7, nu.Value);
        }

        [Fact]
        public void SaveFormPictureSavesTheFormAsJpeg()
        {
            string file = Path.Combine(profileFolder, "form.jpg");
            using (Form form = new Form { BackColor = Color.Red, Width = 240, Height = 160 })
            {
                // The form is shown and DoEvents is called so that it is painted before the
                // picture is taken.
                form.Show();
                Application.DoEvents();
                Answer(dialog => { dialog.ActiveControl.Text = file; return dialog.AcceptButton; },
                    () => new DaldelorTools().SaveFormPicture(form));
                // The using block frees the file before Dispose deletes the folder.
                using (Bitmap picture = new Bitmap(file))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, picture.RawFormat);
                    // The picture has the size of the whole window, not only its client area.
                    Assert.Equal(form.Size, picture.Size);
                    Color middle = picture.GetPixel(form.Width / 2, form.Height / 2);
                    // Loose limits let JPEG compression shift the red a little.
                    Assert.True(middle.R > 200 && middle.G < 60 && middle.B < 60, middle.ToString());
                }
            }
        }

        [Fact]
        public void APFVersionIsReadFromTheFileBesideTheProgram()
        {
            string file = Path.Combine(Application.StartupPath, "APF.ver");
            // The file is written beside the program, so finally removes it even if an assertion
            // fails.
            try
            {
                File.WriteAllBytes(file, new byte[] { 3, 2, 0, (byte)'V', 0, 0, (byte)'7' });
                Assert.Equal("V7", DaldelorTools.GetAPFVersionName());
                File.Delete(file);
                // Without the file the version name is empty.
                Assert.Equal("", DaldelorTools.GetAPFVersionName());
            }
            finally
            {
                // File.Delete does not throw when the file is already gone.
                File.Delete(file);
            }
        }

        [Fact]
        public void APFTypeNamesTheTopFourBits()
        {
            // The hex digit above the low 12 bits picks the name, so 0x3012 gives 3 and 0xFFFF
            // gives 15.
            Assert.Equal("3(208V 80A)", DaldelorTools.GetAPFType(0x3012));
            Assert.Equal("9(unkown)", DaldelorTools.GetAPFType(0x9000));
            Assert.Equal("15(400V special)", DaldelorTools.GetAPFType(0xFFFF));
            // A value above 0xFFFF gives an empty string.
            Assert.Equal("", DaldelorTools.GetAPFType(0x10000));
        }

        [Fact]
        public void UpsCodesTurnIntoTextsAndBack()
        {
            // Each code turns into its text and back into the same code.
            foreach (string code in new[] { "0", "1", "2", "3", "4", "5", "6", "7", "9", "A" })
                Assert.Equal(code, DaldelorTools.GetUPS_OutputVoltageValue(DaldelorTools.GetUPS_OutputVoltageData(code)));
            foreach (string code in new[] { "0", "1", "2", "3" })
                Assert.Equal(code, DaldelorTools.GetUPS_ModeValue(DaldelorTools.GetUPS_ModeData(code)));
            // The text "100V" maps back to the code "2".
            Assert.Equal("2", DaldelorTools.GetUPS_OutputVoltageValue("100V"));
        }
    }
}
