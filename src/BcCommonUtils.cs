/*
 * These are static helpers shared by the WPF windows. They cover WinForms color and font dialogs
 * adapted to WPF values, numeric snapping, and collecting validation errors from a logical tree.
 * They also turn text into path fragments and initials, and fill list controls with enum names.
 * Each method is independent and keeps no state beyond a compiled word regex.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using TWWPFUtilityLib;

namespace lanbevo
{
    class BcCommonUtils
    {
        /// <summary>
        /// Matches runs of word characters; Initials uses it to split text into words.
        /// </summary>
        private static Regex reWord = new Regex(@"\w+", RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Converts the WPF color to a System.Drawing color so the WinForms dialog opens on it. The
        /// ref value is overwritten, alpha included, only when the user presses OK. On cancel it is
        /// left untouched and false is returned.
        /// </summary>
        public static bool ChooseColorDialog(ref System.Windows.Media.Color color)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.AnyColor = true;
            dialog.FullOpen = true;
            dialog.Color = c;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                color.A = dialog.Color.A;
                color.R = dialog.Color.R;
                color.G = dialog.Color.G;
                color.B = dialog.Color.B;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ChooseFontDialog(ref string font, ref bool bold, ref bool italic)
        {
            System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog();
            dialog.FontMustExist = true;
            dialog.ShowEffects = false;
            dialog.ShowHelp = false;

            // A null or empty font name leaves the dialog on its own default font.
            if (font != null && font.Length > 0)
            {
                System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
                if (bold)
                {
                    style |= System.Drawing.FontStyle.Bold;
                }
                if (italic)
                {
                    style |= System.Drawing.FontStyle.Italic;
                }
                // The 12-point size only serves to preselect the face and style. Only the name,
                // bold and italic are copied back on OK.
                System.Drawing.Font f = new System.Drawing.Font(font, 12.0f, style);
                dialog.Font = f;
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                font = dialog.Font.Name;
                bold = dialog.Font.Bold;
                italic = dialog.Font.Italic;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rounds value to the nearest multiple of snapTo, with halves going away from zero.
        /// Example: value 7.3, snapTo 2.5 gives 2.92, rounded to 3, times 2.5 is 7.5. A snapTo of
        /// zero or below returns value unchanged.
        /// </summary>
        public static double SnapDouble(double value, double snapTo)
        {
            if (snapTo > 0)
            {
                value /= snapTo;
                value = Math.Round(value, MidpointRounding.AwayFromZero);
                value *= snapTo;
            }
            return value;
        }

        /// <summary>
        /// Walks the logical tree depth-first and counts nodes that carry validation errors. A node
        /// with errors has its messages appended, one per line, and its children are not visited.
        /// The first erroneous node found gets keyboard focus if it can take input.
        /// </summary>
        private static int GetAllFieldErrors(ref int numErrors, StringBuilder sb, DependencyObject node)
        {
            if (node != null)
            {
                if (Validation.GetHasError(node))
                {
                    numErrors++;
                    if (numErrors == 1)
                    {
                        if (node is IInputElement)
                        {
                            System.Windows.Input.Keyboard.Focus((IInputElement)node);
                        }
                    }
                    foreach (ValidationError err in Validation.GetErrors(node))
                    {
                        sb.Append(err.ErrorContent.ToString());
                        sb.Append("\r\n");
                    }
                }
                else
                {
                    // Children that are not DependencyObjects become null and are ignored by the
                    // null check on entry.
                    foreach (object o in LogicalTreeHelper.GetChildren(node))
                    {
                        DependencyObject childNode = o as DependencyObject;
                        GetAllFieldErrors(ref numErrors, sb, childNode);
                    }
                }
            }
            return numErrors;
        }

        /// <summary>
        /// Throws a plain Exception whose message lists every collected error separated by CRLF.
        /// The first invalid field has already been focused. It returns normally when nothing under
        /// depOb has errors.
        /// </summary>
        public static void CheckAllFieldsAreValid(DependencyObject depOb)
        {
            StringBuilder sb = new StringBuilder();
            int numErrors = 0;
            GetAllFieldErrors(ref numErrors, sb, depOb);
            if (numErrors > 0)
            {
                throw new Exception(sb.ToString());
            }
        }

        /// <summary>
        /// Builds a single file-name-safe token. Whitespace, commas and characters from
        /// Path.GetInvalidFileNameChars become underscores. A run of such characters collapses into
        /// one underscore. Example: "a, b" keeps 'a', turns ',' into '_', drops the following space
        /// because replaced is already true, then keeps 'b', giving "a_b". Null input yields "".
        /// </summary>
        public static string CleanPathString(string p)
        {
            if (p == null)
            {
                return "";
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = p.ToCharArray();

            StringBuilder sb = new StringBuilder();
            bool replaced = false;

            foreach (char c in chars)
            {
                bool bad = Char.IsWhiteSpace(c);
                if (bad == false)
                {
                    if (c == ',')
                    {
                        bad = true;
                    }
                    else
                    {
                        foreach (char invalidChar in invalid)
                        {
                            if (invalidChar == c)
                            {
                                bad = true;
                                break;
                            }
                        }
                    }
                }
                if (bad == false)
                {
                    sb.Append(c);
                }
                else
                {
                    if (replaced == false)
                    {
                        sb.Append('_');
                    }
                }
                // Tracks whether the previous character was bad, which is what lets a run produce
                // only one underscore.
                replaced = bad;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips basePath from the front of path when path lies under it. Example: base "C:\data"
        /// and path "C:\data\x\y.xml" give "x\y.xml". A path not under the base, or an empty base,
        /// is returned as given.
        /// </summary>
        public static string RemoveBasePath(string path, string basePath)
        {
            if (basePath != null && basePath.Length > 0)
            {
                // make sure the base path ends with a separator
                string bp;
                if (basePath[basePath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    bp = basePath + Path.DirectorySeparatorChar;
                }
                else
                {
                    bp = basePath;
                }
                // Comparing against the separator-terminated base stops "C:\data" from matching
                // "C:\database\file".
                if (path.StartsWith(bp))
                {
                    path = path.Substring(bp.Length);
                }
            }
            return path;
        }

        /// <summary>
        /// Takes the first letter of each of the first maxInitials words and uppercases only the
        /// first one. Example: "hello big world" with 2 gives "Hb".
        /// </summary>
        public static string Initials(string text, int maxInitials)
        {
            StringBuilder initials = new StringBuilder();
            MatchCollection mc = reWord.Matches(text);
            for (int i = 0; i < mc.Count && i < maxInitials; i++)
            {
                string str = mc[i].ToString(); // this contains the matched word
                if (str.Length > 0)
                {
                    string s = str.Substring(0, 1);
                    if (i == 0)
                    {
                        s = s.ToUpper();
                    }
                    initials.Append(s);
                }
            }
            return initials.ToString();
        }

        /// <summary>
        /// Replaces the control's items with the enum's names in the order Enum.GetNames returns
        /// them, each passed through HumanizeConverter. The items are display strings, not enum
        /// values.
        /// </summary>
        public static void LoadEnumIntoList<TEnumType>(ItemsControl ctrl)
        {
            HumanizeConverter hc = new HumanizeConverter();
            string[] names = Enum.GetNames(typeof(TEnumType));

            ctrl.Items.Clear();

            foreach (string s in names)
            {
                ctrl.Items.Add(hc.Humanize(s));
            }
        }
    }
}
