/*
 * A static helper class for a WinForms tool. It reads and writes keys in the Windows profile
 * through kernel32, and it closes the program when the current time falls outside a date window.
 * It also fills a combo box or menu with serial ports sorted by number, and offers TextBox
 * handlers that filter keys or clamp text to a "min,max" range held in the control's Tag. The rest
 * covers file and folder dialogs, color and hex conversion, saving a screenshot of a form, and
 * tables that map display text to single-character device codes and back. Float_KeyUp calls
 * RangeFloat_Leave, so clamping can happen while the user types and not only on leave.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace Daldelor.Tools
{
    /// <summary>
    /// 工具類 DaldelorTools
    /// </summary>
    public class DaldelorTools
    {

        #region /* ***** Normal Methods ***** */
        /// <summary>
        /// Reads a key from the Windows profile (win.ini), not from a named INI file; a missing key
        /// yields lpDefault.
        /// </summary>
        [DllImport("kernel32")]
        static extern bool GetProfileString(
            string lpApplicationName,	// points to section name
            string lpKeyName,           // points to key name
            string lpDefault,           // points to default string
            StringBuilder lpReturnedString, // points to destination buffer
            int nSize                   // size of destination buffer
        );
        /// <summary>
        /// Writes a key into the same Windows profile that GetProfileString reads.
        /// </summary>
        [DllImport("kernel32")]
        static extern bool WriteProfileString(
            string lpApplicationName,	// pointer to section name
            string lpKeyName,			// pointer to key name
            string lpString			    // pointer to string to add
            );

        /// <summary>
        /// 寫入INI檔
        /// </summary>
        /// <param name="section">INI檔區段名稱</param>
        /// <param name="keyName">ID名稱</param>
        /// <param name="stringValue">value</param>
        /// <returns>true or false</returns>
        public static bool WriteStringToINI(string section, string keyName, string stringValue)
        {
            // Passes the arguments through unchanged; the result is the Win32 success flag.
            return WriteProfileString(section, keyName, stringValue);
        }
        /// <summary>
        /// 讀取INI檔
        /// </summary>
        /// <param name="section">INI檔區段名稱</param>
        /// <param name="key">ID名稱</param>
        /// <returns>data</returns>
        public static string GetStringFromINI(string section, string key)
        {
            // The buffer capacity and the nSize argument below must agree (256 here); longer
            // stored values are cut short.
            StringBuilder temp = new StringBuilder(256);
            // The default is "" and the call's return value is ignored, so a missing key shows up
            // as an empty string, which CheckDate treats as a first run.
            GetProfileString(section, key, "", temp, 256);
            return temp.ToString();

        }
        /// <summary>
        /// 檢查日期是否有效 
        /// 輸入值:INI filename section keyName LimitStartDate LimitEndDate
        /// </summary>
        /// <param name="keyName">ID名稱</param>
        /// <param name="section">INI檔區段名稱</param>
        /// <param name="limitStartDate">限制起始日期</param>
        /// <param name="limitEndDate">限制結束日期</param>
        public static void CheckDate(string section, string keyName, string limitStartDate, string limitEndDate)
        {
            // The timestamp written on the previous call, in "yyyy-MM-dd HH:mm:ss" form.
            string strDataTime = GetStringFromINI(section, keyName);
            // One captured time serves for every comparison and every write in this call.
            DateTime SetDataTime = DateTime.Now;

            if (strDataTime == "")
            {
                // The stamp is written before the limit check, so it exists even when the process
                // exits next.
                WriteStringToINI(section, keyName, SetDataTime.ToString("yyyy-MM-dd HH:mm:ss"));
                if (!CheckDateLimit(SetDataTime, limitStartDate, limitEndDate))
                {
                    MessageBox.Show("Over Date.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(Environment.ExitCode);
                }
            }
            else
            {
                // A stored time later than now means the clock reads earlier than at the last
                // recorded run, and the process exits. Text that Convert.ToDateTime cannot parse
                // throws from here to the caller.
                if (Convert.ToDateTime(strDataTime) > DateTime.Now)
                {
                    MessageBox.Show("Over Date.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(Environment.ExitCode);
                }
                // If the time is outside the window, the stamp is still refreshed before the exit.
                if (!CheckDateLimit(SetDataTime, limitStartDate, limitEndDate))
                {
                    MessageBox.Show("Over Date.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    WriteStringToINI(section, keyName, SetDataTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    Environment.Exit(Environment.ExitCode);
                }
                // On the normal path the stamp is refreshed, so the next run compares against this
                // run's time.
                WriteStringToINI(section, keyName, SetDataTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
        /// <summary>
        /// 檢查目前時間是否超過有效期
        /// </summary>
        /// <param name="date">目前日期</param>
        /// <param name="limitStartDate">限制起始日期</param>
        /// <param name="limitEndDate">限制結束日期</param>
        /// <returns>true or false</returns>
        public static bool CheckDateLimit(DateTime date, string limitStartDate, string limitEndDate)
        {
            // Both bounds are inclusive. Limits are parsed in the current culture, and a date-only
            // end string means midnight at its start, so later times on that day fail.
            if (date > Convert.ToDateTime(limitEndDate) || date < Convert.ToDateTime(limitStartDate))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 列印異常訊息
        /// </summary>
        /// <param name="funcName">目前執行的function名</param>
        /// <param name="msg">異常訊息</param>
        public static void PrintCatchErr(string funcName, string msg)
        {
            // Writes only to the console, so the output is invisible in a WinForms app unless a
            // console is attached.
            Console.WriteLine("= = = = = Error = = = = =");
            Console.WriteLine(funcName);
            Console.WriteLine(msg);
            Console.WriteLine("= = = = = End = = = = = =");
        }
        /// <summary>
        /// 列印訊息
        /// </summary>
        /// <param name="funcName">目前執行的function名</param>
        /// <param name="msg">訊息</param>
        public static void PrintMsg(String funcName, String msg)
        {
            Console.WriteLine("= = = = = Message = = = = =");
            Console.WriteLine(funcName);
            Console.WriteLine(msg);
            Console.WriteLine("= = = = = = End = = = = = =");

        }
        /// <summary>
        /// 所有ComboBox塞初始值
        /// </summary>
        /// <param name="cc">所有組件</param>
        public static void setComboOBJ(Control.ControlCollection cc)
        {
            ComboBox cb;
            // Walks the collection recursively. Only TabControl, Panel (including TabPage and
            // other Panel subclasses) and GroupBox are descended into, so combo boxes inside other
            // containers are not reached.
            foreach (Control ctrl in cc)
            {
                if (ctrl is TabControl)
                {
                    setComboOBJ(ctrl.Controls);
                }
                else if (ctrl is TabPage)
                {
                    setComboOBJ(ctrl.Controls);
                }
                else if (ctrl is Panel)
                {
                    setComboOBJ(ctrl.Controls);
                }
                else if (ctrl is GroupBox)
                {
                    setComboOBJ(ctrl.Controls);
                }
                else if (ctrl is ComboBox)
                {
                    cb = (ComboBox)ctrl;
                    // Empty combo boxes are left alone, because setting SelectedIndex to 0 on an
                    // empty list throws.
                    if (cb.Items.Count > 0)
                        cb.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// ComboBox塞初始值
        /// </summary>
        /// <param name="cb">ComboBox</param>
        private static void SetComboBox(ComboBox cb)
        {
            // Applies the same rule as the ComboBox branch of setComboOBJ.
            if (cb.Items.Count > 0)
                cb.SelectedIndex = 0;
        }

        /// <summary>
        /// 搜尋電腦內部存在的Com Port
        /// </summary>
        public static void ComboAddPort(ComboBox cbo)
        {
            // The list is cleared first, so repeated calls do not stack duplicate entries.
            cbo.Items.Clear();
            List<string> comports = SearchPort();
            for (int j = 0; j < comports.Count; j++)
                cbo.Items.Add(comports[j]);
        }

        /// <summary>
        /// Does the same as ComboAddPort but adds each port name as a drop-down item of the menu
        /// entry.
        /// </summary>
        public static void StripMenuAddPort(ToolStripMenuItem menuItem)
        {
            menuItem.DropDownItems.Clear();
            List<string> comports = SearchPort();
            for (int j = 0; j < comports.Count; j++)
                menuItem.DropDownItems.Add(comports[j]);
        }

        /// <summary>
        /// 排序Com Port
        /// </summary>
        /// <returns>新排序的Com Port陣列</returns>
        private static List<string> SearchPort()
        {
            //取得原來的Com Port陣列
            string[] ports = CheckPortString();
            //採用比較器對Com Port陣列進重新排序
            List<string> list = new List<string>(ports);
            // Strips the first three characters and compares the remaining numbers. For example,
            // COM3 against COM10 gives 3-10 = -7, so COM3 sorts first, while plain string order
            // would put COM10 first.
            Comparison<string> comparer = delegate(string name1, string name2)
            {
                // This parse cannot throw here, because CheckPortString has already dropped every
                // name whose suffix is not an integer.
                int num1 = Convert.ToInt32(name1.Remove(0, "COM".Length));
                int num2 = Convert.ToInt32(name2.Remove(0, "COM".Length));
                return num1-num2;
            };
            list.Sort(comparer);

            return list;
        }
        private static String[] CheckPortString()
        {
            // GetPortNames can return names that do not have the "COMn" form.
            String[] PortNameArray = SerialPort.GetPortNames();
            List<string> PortNameList = PortNameArray.ToList();

            // Walks backwards so that RemoveAt on the list removes only later positions, keeping
            // the earlier indices aligned with the array.
            int count = PortNameArray.Length-1;
            while (count > -1)
            {
                try
                {
                    // Parses only as a test and discards the result. Any exception, including one
                    // from Remove on a name shorter than three characters, drops that entry, so
                    // "COM3" stays while a name like "CNCA0" goes.
                    Convert.ToInt32(PortNameArray[count].Remove(0, "COM".Length));
                }
                catch (Exception)
                {
                    PortNameList.RemoveAt(count);
                }
                count--;

            }
            return PortNameList.ToArray();
        }
        /// <summary>
        /// 顏色轉換成16進位字串格式
        /// </summary>
        /// <param name="c">顏色</param>
        /// <returns>16進位字串</returns>
        public static string ColorToHex(Color c)
        {
            // "X2" always gives two uppercase hex digits per channel and alpha is dropped, so
            // Color.Red becomes "#FF0000".
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
        /// <summary>
        /// 16進位字串轉換成顏色格式
        /// </summary>
        /// <param name="hex">16進位字串</param>
        /// <returns>顏色格式</returns>
        public static Color HexToColor(string hex)
        {
            // FromHtml also accepts the short "#RGB" form and named colors, and it throws on text
            // it cannot read. It round-trips opaque values from ColorToHex.
            return ColorTranslator.FromHtml(hex);
        }
        /// <summary>
        /// 選擇目錄檔
        /// </summary>
        /// <returns>目錄檔路徑</returns>
        public static string GetFolderPath()
        {
            FolderBrowserDialog fldlg = new FolderBrowserDialog();
            fldlg.RootFolder = System.Environment.SpecialFolder.Desktop;
            fldlg.SelectedPath = "C:\\";
            fldlg.ShowNewFolderButton = true;
            // The dialog result is not checked; whichever button closes it, SelectedPath is
            // returned, and a cancel leaves the preset "C:\\".
            fldlg.ShowDialog();
            return fldlg.SelectedPath;
        }
        /// <summary>
        /// 選擇另存新檔
        /// </summary>
        /// <param name="strFilter">檔案過濾</param>
        /// <returns>儲存檔名</returns>
        public static string GetSavePath(string strFilter)
        {
            SaveFileDialog savefiledl = new SaveFileDialog();
            savefiledl.AddExtension = true;
            savefiledl.CheckFileExists = false;
            savefiledl.Filter = strFilter;
            savefiledl.FilterIndex = 1;
            savefiledl.OverwritePrompt = true;
            savefiledl.RestoreDirectory = true;
            // Cancel gives an empty string and any other result gives the chosen name. An existing
            // file prompts for overwrite.
            if (savefiledl.ShowDialog() == DialogResult.Cancel) return ""; else return savefiledl.FileName;
        }
        /// <summary>
        /// 選擇開啟檔案
        /// </summary>
        /// <param name="strFilter">檔案過濾執行副檔名</param>
        /// <returns>開啟檔名</returns>
        public static string GetOpenPath(string strFilter)
        {
            OpenFileDialog openfiledl = new OpenFileDialog();
            openfiledl.InitialDirectory = "C:\\";
            openfiledl.AddExtension = true;
            openfiledl.CheckFileExists = false;
            openfiledl.Filter = strFilter;
            openfiledl.FilterIndex = 1;
            openfiledl.RestoreDirectory = true;
            // With CheckFileExists off, a typed name that does not exist is returned as it is;
            // cancel gives an empty string.
            if (openfiledl.ShowDialog() == DialogResult.Cancel) return ""; else return openfiledl.FileName;
        }
        /*-----------------------------------------------
            * 不可以輸入任何字元的TextBox
            -----------------------------------------------*/
        public static void NoKeyIn_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key press is consumed, including backspace, so the text can change only from
            // code.
            e.Handled = true;
        }
        /*-----------------------------------------------
            * 不可以輸入中文字的TextBox
            -----------------------------------------------*/
        public static void NoChinese_TextChanged(Object sender, EventArgs e)
        {
            // The sender must be a TextBox; any other sender makes txt null and throws on the next
            // access.
            TextBox txt = sender as TextBox;
            // Matches any single character in the CJK Unified Ideographs range U+4E00 to U+9FA5.
            string pattern = "[\u4e00-\u9fa5]";
            Regex reg = new Regex(pattern);
            Match m = reg.Match(txt.Text);
            if (m.Success)
            {
                MessageBox.Show("Please types letters or numbers.");
                // One match clears the whole text, not just the offending character. Clearing
                // raises TextChanged again, and the empty text fails the match, so it stops after
                // one extra call.
                txt.Text = "";
            }
        }
        /// <summary>
        /// 限制TextBox只能輸入ASCII可列印字元
        /// </summary>
        public static void LetterDigit_KeyPress(Object sender, KeyPressEventArgs e)
        {

            // Lets through control characters (backspace, Ctrl shortcuts) and printable ASCII from
            // space (0x20) to '~' (0x7E); for example, 'é' is rejected.
            if ((char.IsControl(e.KeyChar) || (e.KeyChar >= ' ' && e.KeyChar <= '~')))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 限制TextBox只能輸入整數
        /// </summary>
        public static void INT_KeyPress(Object sender, KeyPressEventArgs e)
        {
            // char.IsDigit also accepts other Unicode decimal digits such as full-width ones. A
            // minus sign is blocked, so only non-negative entries can be typed.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same logic, line for line, as Float_KeyPress.
        /// </summary>
        public static void Float_KeyPress_source(Object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar.CompareTo('.') != 0 && e.KeyChar.CompareTo(',') != 0)
            {
                e.Handled = true;
            }
            if (e.KeyChar.CompareTo('.') == 0 || e.KeyChar.CompareTo(',') == 0)
            {
                // Formats 0.5 in the current culture ("0.5" or "0,5") and takes index 1 as the
                // decimal separator.
                string decimalSeparator = 0.5f.ToString().Substring(1, 1);
                // The separator that does not belong to the culture is consumed.
                if (decimalSeparator == "," && e.KeyChar == '.') e.Handled = true;
                if (decimalSeparator == "." && e.KeyChar == ',') e.Handled = true;
                TextBox tx = sender as TextBox;
                // Swaps the key for the null character, so no separator goes in when the box is
                // empty or already holds one. For example, "3" plus '.' gives "3.", while "3.1"
                // plus '.' adds nothing.
                if (tx.Text == "") e.KeyChar = '\0';
                for (int i = 0; i < tx.Text.Length; i++)
                    if (tx.Text.Substring(i, 1) == "," || tx.Text.Substring(i, 1) == ".") e.KeyChar = '\0';
            }
        }
        /// <summary>
        /// 限制TextBox只能輸入浮點數
        /// </summary>
        public static void Float_KeyPress(Object sender, KeyPressEventArgs e)
        {
            // Discards anything other than digits, control keys, '.' and ','.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar.CompareTo('.') != 0 && e.KeyChar.CompareTo(',') != 0)
            {
                e.Handled = true;
            }
            if (e.KeyChar.CompareTo('.') == 0 || e.KeyChar.CompareTo(',') == 0)
            {
                // Formats 0.5 in the current culture and reads the separator at index 1.
                string decimalSeparator = 0.5f.ToString().Substring(1, 1);
                if (decimalSeparator == "," && e.KeyChar == '.') e.Handled = true;
                if (decimalSeparator == "." && e.KeyChar == ',') e.Handled = true;
                TextBox tx = sender as TextBox;
                // Same rule as in Float_KeyPress_source: no separator in an empty box or in one
                // that already contains a separator.
                if (tx.Text == "") e.KeyChar = '\0';
                for (int i = 0; i < tx.Text.Length; i++)
                    if (tx.Text.Substring(i, 1) == "," || tx.Text.Substring(i, 1) == ".") e.KeyChar = '\0';
            }
        }
        /// <summary>
        /// 浮點數TextBox按下之後
        /// </summary>
        public static void Float_KeyUp(Object sender, KeyEventArgs e)
        {
            TextBox tx = sender as TextBox;
            // These early returns skip clamping for text the user may still be extending: empty,
            // "0" or "1", "0." or "0,", and anything ending in a separator. With Tag "1,5", typing
            // "0.5" passes through "0" and "0." and then clamps to "1.0".
            if (tx.Text == "") return;
            if (tx.Text.Length == 1 && (tx.Text == "0" || tx.Text == "1")) return;
            if (tx.Text.Length == 2 && (tx.Text.Substring(0, 2) == "0," || tx.Text.Substring(0, 2) == "0.")) return;
            if (tx.Text.Substring(tx.Text.Length - 1, 1) == "," || tx.Text.Substring(tx.Text.Length - 1, 1) == ".") return;
            // The KeyEventArgs is passed on as plain EventArgs; RangeFloat_Leave uses only the
            // sender.
            RangeFloat_Leave(sender, e);
        }
        /// <summary>
        /// 限制TextBox離開控制項時，最大值小於最小值時進行修正的事件
        /// </summary>
        public static void RangeInt_Leave(Object sender, EventArgs e)
        {
            // The Tag must hold a "min,max" string such as "0,100"; a null Tag throws.
            TextBox txIntLeave = sender as TextBox;
            // Empty text is treated as 0 and then clamped like any other value.
            if (txIntLeave.Text == "") txIntLeave.Text = "0";
            string[] RangeLimits = txIntLeave.Tag.ToString().Split(',');
            int i_Min = Convert.ToInt32(RangeLimits[0]);
            int i_Max = Convert.ToInt32(RangeLimits[1]);
            int Data = Convert.ToInt32(txIntLeave.Text);

            // Data keeps the parsed value, so only one of these two assignments applies when min
            // is no greater than max.
            if (Data < i_Min) txIntLeave.Text = i_Min.ToString();
            if (Data > i_Max) txIntLeave.Text = i_Max.ToString();
            // The round trip through UInt32 strips leading zeros, so "007" becomes "7". It accepts
            // only non-negative text.
            txIntLeave.Text = Convert.ToUInt32(txIntLeave.Text).ToString();
        }
        /// <summary>
        /// TextBox放入目前值離開TextBox，浮點數範圍施行的Leave事件
        /// </summary>
        public static void RangeFloat_Leave(Object sender, EventArgs e)
        {
            TextBox txFloatLeave = sender as TextBox;
            if (txFloatLeave.Text == "") txFloatLeave.Text = "0";
            // The limits come from the Tag as "min,max" and are parsed in the current culture by
            // Convert.ToSingle.
            string[] RangeLimits = txFloatLeave.Tag.ToString().Split(',');
            float f_Min = Convert.ToSingle(RangeLimits[0]);
            float f_Max = Convert.ToSingle(RangeLimits[1]);
            float Data = Convert.ToSingle(txFloatLeave.Text);

            // "####0.0" keeps at least one integer digit and exactly one decimal, so 12.34 shows
            // as "12.3".
            if (Data < f_Min) txFloatLeave.Text = f_Min.ToString("####0.0");
            if (Data > f_Max) txFloatLeave.Text = f_Max.ToString("####0.0");
            // In-range values are reformatted too, so "7" becomes "7.0".
            txFloatLeave.Text = Convert.ToSingle(txFloatLeave.Text).ToString("####0.0");
        }
        /// <summary>
        /// 提供Modbus傳送時，將Register資料轉換為字元
        /// </summary>
        /// <param name="rdJBUS">Register資料</param>
        /// <param name="addr">位址</param>
        /// <param name="len">長度</param>
        /// <returns>回傳字元資料</returns>
        private string TransByteToChar(ref int[] rdJBUS, int addr, int len)
        {
            // Each register holds two characters: value/256 is the first and value%256 the second.
            // For example, 16706 gives 65 and 66, which is "AB".
            string rs = "";
            for (int i = 0; i < len; i++)
            {
                rs = rs + Convert.ToChar(rdJBUS[addr + i] / 256);
                rs = rs + Convert.ToChar(rdJBUS[addr + i] % 256);
            }
            return rs;
        }
        /// <summary>
        /// 字元傳送時，把資料寫入Register資料
        /// </summary>
        /// <param name="wrJBUS">Register</param>
        /// <param name="addr">位址</param>
        /// <param name="len">長度</param>
        /// <param name="str">字元資料</param>
        private void TransCharToByte(ref int[] wrJBUS, int addr, int len, string str)
        {
            byte T1;
            byte T2;
            int i;
            // The len registers are zeroed first, so a shorter string leaves trailing zeros.
            for (i = 0; i < len; i++) wrJBUS[addr + i] = 0;
            // Packs the characters in pairs, and an odd last character gets a zero low byte. For
            // example, "ABC" gives 16706 and then 17152 (67*256).
            for (i = 0; i < str.Length; i += 2)
            {
                T1 = 0; T2 = 0;
                // Convert.ToByte throws OverflowException for a character above 255.
                T1 = Convert.ToByte(Convert.ToChar(str.Substring(i, 1)));
                if (i + 1 < str.Length) T2 = Convert.ToByte(Convert.ToChar(str.Substring(i + 1, 1)));
                wrJBUS[addr + i / 2] = T1 * 256 + T2;
            }
        }
        /// <summary>
        /// 設定NumericUpDown的最大最小範圍
        /// </summary>
        /// <param name="nu">NumericUpDown顯示資料</param>
        /// <param name="value">設定SampleTime</param>
        public static void SetNumericUpDown(NumericUpDown nu, int value)
        {
            // Assigning NumericUpDown.Value outside Minimum..Maximum throws
            // ArgumentOutOfRangeException, so the value is clamped first. With a Maximum of 100,
            // an input of 250 sets 100.
            if (value > nu.Maximum)
            {
                nu.Value = nu.Maximum;
            }
            else if (value < nu.Minimum)
            {
                nu.Value = nu.Minimum;
            }
            else
            {
                nu.Value = value;
            }
        }
        /// <summary>
        /// 存螢幕影像起來
        /// </summary>
        /// <param name="frm">Form</param>
        public void SaveFormPicture(Form frm)
        {
            Bitmap b = null;
            Graphics g = null;
            Stream fs = null;
            try
            {
                b = new Bitmap(frm.Width, frm.Height);
                g = Graphics.FromImage(b);
                // Copies whatever pixels are on screen at the form's location, overlapping windows
                // included. The capture happens before the dialog opens, so the dialog is not in
                // the image.
                g.CopyFromScreen(new Point(frm.Location.X, frm.Location.Y), new Point(0, 0), new Size(frm.Width, frm.Height));
                // Gets the device context and releases it at once, with no drawing in between.
                IntPtr dc1 = g.GetHdc();
                g.ReleaseHdc(dc1);
                SaveFileDialog SaveFileDialog1 = new SaveFileDialog();
                SaveFileDialog1.Filter = "JPEG(*.JPG,*.JPEG)|*.jpg|Bitmap(*.bmp)|*.bmp|Gif(*.GIF)|*.gif|PNG(*.PNG)|*.png";
                SaveFileDialog1.Title = "Save as...";
                SaveFileDialog1.ShowDialog();

                // A cancelled dialog leaves FileName empty. The method returns, and the finally
                // block still disposes the bitmap and graphics.
                if (SaveFileDialog1.FileName == "")
                {
                    return;
                }

                // The form is raised and repainted after the capture, so this does not change the
                // saved image.
                frm.BringToFront();
                frm.Refresh();

                // OpenFile creates or overwrites the chosen file.
                fs = SaveFileDialog1.OpenFile();

                // FilterIndex is 1-based and follows the order of the filter string; the typed
                // extension does not choose the format.
                switch (SaveFileDialog1.FilterIndex)
                {
                    case 1:
                        b.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;

                    case 2:
                        b.Save(fs, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;

                    case 3:
                        b.Save(fs, System.Drawing.Imaging.ImageFormat.Gif);
                        break;

                    case 4:
                        b.Save(fs, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                }
                // The stream is closed here and again in finally, and a second Close on a closed
                // stream has no effect.
                fs.Close();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown.
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (fs != null) fs.Close();
                if (g != null) g.Dispose();
                if (b != null) b.Dispose();
            }
        }
        /// <summary>
        /// 讀取檔案APF.ver的版本
        /// </summary>
        /// <returns>版本</returns>
        public static string GetAPFVersionName()
        {
            FileStream fs = null;
            BinaryReader br = null;
            string ApfId = "";
            try
            {
                // OpenOrCreate makes an empty file when none exists. Reading APFData[0] from an
                // empty file then throws, and the catch leaves "" as the result.
                fs = File.Open(Application.StartupPath + "\\APF.ver", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                br = new BinaryReader(fs);
                Byte[] APFData = br.ReadBytes((int)fs.Length);
                // Byte 0 gives a position step and byte 1 a length. The i-th ID byte is read from
                // index start*(i+1), so a start of 3 and a length of 2 read indices 3 and 6.
                int IDstartPos = APFData[0];
                int IDstringByteLen = APFData[1];
                byte[] IDbytes = new byte[IDstringByteLen];
                for (int i = 0; i < IDstringByteLen; i++)
                {
                    IDbytes[i] = APFData[IDstartPos + IDstartPos * i];
                }
                // Encoding.Default is the system ANSI code page on .NET Framework.
                ApfId = System.Text.Encoding.Default.GetString(IDbytes);
            }
            catch (Exception) { }
            finally
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }
            // ApfId is assigned only after all the bytes are read, so any exception yields "".
            return ApfId;
        }
    
        public static string GetAPFType(int ver)
        {

            // Integer division by 4096 selects the bits above the low twelve. For example, 12288
            // gives 3 and "3(208V 80A)". A negative ver or one of 65536 or more falls through and
            // returns "".
            int Type = ver / 4096;
            string TypeStr = "";
            switch (Type)
            {
                case 0: TypeStr = Type.ToString() + "(400V 80A)"; break;
                case 1: TypeStr = Type.ToString() + "(480V 80A)"; break;
                case 2: TypeStr = Type.ToString() + "(440V 80A)"; break;
                case 3: TypeStr = Type.ToString() + "(208V 80A)"; break;
                case 4: TypeStr = Type.ToString() + "(400V 50 ~ 100A)"; break;
                case 5: TypeStr = Type.ToString() + "(480V 50 ~ 100A)"; break;
                case 6: TypeStr = Type.ToString() + "(440V 50 ~ 100A)"; break;
                case 7: TypeStr = Type.ToString() + "(208V 50 ~ 100A)"; break;
                // Types 8 through 14 share one label.
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14: TypeStr = Type.ToString() + "(unkown)"; break;
                case 15: TypeStr = Type.ToString() + "(400V special)"; break;
            }
            return TypeStr;

        }

        /// <summary>
        /// 設定UPS輸出電壓
        /// </summary>
        /// <param name="VsData">回傳給UPS的資料</param>
        /// <returns>回傳給UPS的真實資料</returns>
        public static string GetUPS_OutputVoltageValue(string VsData)
        {

            // Maps display text to a one-character code, and unrecognized text gets "2", the same
            // code as "220V". The code "8" is never produced.
            switch (VsData)
            {
                case "110V":
                    return "5";
                case "115V":
                    return "6";
                case "120V":
                    return "7";
                case "127V":
                    return "9";
                case "200V":
                    return "0";
                case "208V":
                    return "1";
                case "220V":
                    return "2";
                case "230V":
                    return "3";
                case "240V":
                    return "4";
                case "250V":
                    return "A";
                default:
                    return "2";
            }
        }
        /// <summary>
        /// 設定UPS輸出電壓
        /// </summary>
        /// <param name="VsValue">UPS回傳的資料</param>
        /// <returns>轉換要顯示的資料</returns>
        public static string GetUPS_OutputVoltageData(string VsValue)
        {

            // The inverse table: unknown codes map to "220V", so the ten listed voltages
            // round-trip exactly.
            switch (VsValue)
            {
                case "5":
                    return "110V";
                case "6":
                    return "115V";
                case "7":
                    return "120V";
                case "9":
                    return "127V";
                case "0":
                    return "200V";
                case "1":
                    return "208V";
                case "2":
                    return "220V";
                case "3":
                    return "230V";
                case "4":
                    return "240V";
                case "A":
                    return "250V";
                default:
                    return "220V";
            }
        }
        /// <summary>
        /// Unrecognized mode text falls back to "0", the "Normal mode" code.
        /// </summary>
        public static string GetUPS_ModeValue(string modeData)
        {
            switch (modeData)
            {
                case "Normal mode":
                    return "0";
                case "ECO mode":
                    return "1";
                case "CF50":
                    return "2";
                case "CF60":
                    return "3";
            }
            return "0";
        }
        /// <summary>
        /// The inverse of GetUPS_ModeValue. An unknown code returns the string "0" rather than a
        /// mode name.
        /// </summary>
        public static string GetUPS_ModeData(string modeValue)
        {
            switch (modeValue)
            {
                case "0":
                    return "Normal mode";
                case "1":
                    return "ECO mode";
                case "2":
                    return "CF50";
                case "3":
                    return "CF60";
            }
            return "0";
        }
    }
    #endregion

}
