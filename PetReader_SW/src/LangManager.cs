/*
 * Switches the interface language and reads translated strings from the assembly's resources.
 * SetLang maps a language code to a culture and stores it, and it also sets the calling thread's
 * UI culture. The GetLabel overloads and GetLang read that stored culture. ApplyCulture uses
 * reflection to walk a form's control fields and reload their text, position and size from the
 * form's resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace PetReader_SW
{
    /// <summary>
    ///     Summary description for LangManager.
    /// </summary>
    internal class LangManager
    {
        /// <summary>
        /// Used by GetLabel(labelName): resources with the base name PetReader_SW.frmMain in the
        /// assembly that defines frmMain.
        /// </summary>
        private static readonly ResourceManager s_oResMan = new ResourceManager("PetReader_SW.frmMain",
            typeof (frmMain).Assembly);

        /// <summary>
        /// Used for every explicit lookup and reported by GetLang; it starts as a copy of the
        /// current culture and only SetLang replaces it.
        /// </summary>
        private static CultureInfo s_oCultureInfo = new CultureInfo(CultureInfo.CurrentCulture.ToString());

        public static void SetLang(string langName)
        {
            var lang = string.Empty;

            // Matching ignores case through ToUpper, and any unknown code falls back to English,
            // e.g. "pt" gives "pt" but "de" gives "en".
            switch (langName.ToUpper())
            {
                case "ES":
                    lang = "es";
                    break;
                case "PT":
                    lang = "pt";
                    break;
                case "FR":
                    lang = "fr";
                    break;
                case "EN":
                default:
                    lang = "en";
                    break;
            }

            s_oCultureInfo = new CultureInfo(lang);
            // Only the calling thread changes; ApplyCulture's lookups use that thread's UI
            // culture, so SetLang must run on the same thread first.
            Thread.CurrentThread.CurrentUICulture = s_oCultureInfo;
        }

        public static string GetLabel(string labelName)
        {
            var label = string.Empty;
            // Any exception gives an empty string; if the resources have no entry for the key,
            // GetString returns null instead.
            try
            {
                label = s_oResMan.GetString(labelName, s_oCultureInfo);
            }
            catch
            {
            }
            return label;
        }

        public static string GetLabel(string resource, string labelName)
        {
            var label = string.Empty;
            // A new manager is built on each call, e.g. resource "frmSoftwareUpdate" reads
            // PetReader_SW.frmSoftwareUpdate from this assembly; unlike the other overload, a
            // failure returns null.
            var l_objResMan = new ResourceManager("PetReader_SW." + resource, Assembly.GetExecutingAssembly());
            try
            {
                label = l_objResMan.GetString(labelName, s_oCultureInfo);
            }
            catch
            {
                return null;
            }
            return label;
        }

        public static string GetLang()
        {
            // E.g. after SetLang("FR") this returns "fr".
            return s_oCultureInfo.TwoLetterISOLanguageName;
        }

        public static void ApplyCulture(Form form)
        {
            var resources = new ComponentResourceManager(form.GetType());
            // Only private instance fields declared on the form's own class are visited; inherited
            // and public fields are skipped.
            var fields = form.GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.NonPublic |
                                                  BindingFlags.Instance);
            // The form and each control field are suspended first, so the many Location and Size
            // changes below cause one layout pass at the end.
            form.SuspendLayout();
            for (var i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType.IsSubclassOf(typeof (Control)))
                {
                    fields[i].FieldType.InvokeMember("SuspendLayout", BindingFlags.InvokeMethod, null,
                        fields[i].GetValue(form), null);
                }
            }
            string str;
            // The designer key for the form's own caption; null keeps the current caption.
            str = resources.GetString("$this.Text");
            if (str != null)
            {
                form.Text = str;
            }
            for (var i = 0; i < fields.Length; i++)
            {
                // Properties are found on the field's declared type, and a property counts only if
                // it has exactly the type asked for here.
                if (fields[i].FieldType.GetProperty("Text", typeof (string)) != null)
                {
                    // Keys follow the pattern "<fieldName>.<Property>", e.g. "okButton.Text".
                    str = resources.GetString(fields[i].Name + ".Text");
                    if (str != null)
                    {
                        fields[i].FieldType.InvokeMember("Text", BindingFlags.SetProperty, null, fields[i].GetValue(form),
                            new object[] {str});
                    }
                }
                if (fields[i].FieldType.GetProperty("Location", typeof (Point)) != null)
                {
                    var config = (Point) resources.GetObject(fields[i].Name + ".Location");
                    fields[i].FieldType.InvokeMember("Location", BindingFlags.SetProperty, null, fields[i].GetValue(form),
                        new object[] {config});
                }
                if (fields[i].FieldType.GetProperty("Size", typeof (Size)) != null)
                {
                    var config = (Size) resources.GetObject(fields[i].Name + ".Size");
                    fields[i].FieldType.InvokeMember("Size", BindingFlags.SetProperty, null, fields[i].GetValue(form),
                        new object[] {config});
                }
            }
            for (var i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType.IsSubclassOf(typeof (Control)))
                {
                    // ResumeLayout(true) makes each control apply its pending layout now; the form
                    // itself resumes without layout and then lays out once.
                    fields[i].FieldType.InvokeMember("ResumeLayout", BindingFlags.InvokeMethod, null,
                        fields[i].GetValue(form), new object[] {true});
                }
            }
            form.ResumeLayout(false);
            form.PerformLayout();
        }
    }
}
