// A small replacement for the Visual Basic runtime (Microsoft.VisualBasic.dll), which Debian's Mono lacks.
// It holds only the members that Install calls; on Windows the framework's own runtime is used.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public static class DateAndTime
    {
        public static DateTime Now => DateTime.Now;
    }

    public static class Interaction
    {
        public static void MsgBox(object Prompt)
        {
            // Mono's message box is a managed form: it must leave no context that WebClient posts to.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            MessageBox.Show(Convert.ToString(Prompt), Assembly.GetEntryAssembly().GetName().Name, MessageBoxButtons.OK);
        }
    }
}

namespace Microsoft.VisualBasic.CompilerServices
{
    public static class Conversions
    {
        public static string ToString(DateTime Value) => Value.ToString("G");

        public static string ToString(int Value) => Value.ToString();

        /// <summary>
        /// Only plain integer text parses in this stub, and anything else throws; the Visual Basic
        /// runtime also accepts decimal text and rounds it, such as "1.5" giving 2.
        /// </summary>
        public static int ToInteger(string Value) => int.Parse(Value.Trim());
    }

    public static class Operators
    {
        public static int CompareString(string Left, string Right, bool TextCompare)
        {
            return Math.Sign(string.Compare(Left ?? "", Right ?? "", TextCompare ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal));
        }
    }

    public static class ProjectData
    {
        private static Exception CurrentError;

        public static void SetProjectError(Exception ex) => CurrentError = ex;

        public static void ClearProjectError() => CurrentError = null;

        public static void EndApp() => Environment.Exit(0);
    }
}
