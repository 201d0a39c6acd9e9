/*
 * Runs CyroLio's Program.Main inside the test process while a 100 ms WinForms timer on the UI
 * thread scans the open forms. Message boxes are recorded into Messages and closed with Answer,
 * and each merge window or abutment dialog is handed once to the test's callback. Main captures
 * what the program prints by swapping Console.Out, and rethrows the first callback exception after
 * Program.Main returns. WriteConfig writes the configuration file the program reads, and Stl
 * writes binary STL files for tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.TORDATRA.CyroLio;

namespace Tests
{
    /// <summary>
    /// Runs CyroLio's Program.Main in this process. While it runs, a timer hands each open merge
    /// window and abutment dialog to the test and answers message boxes, recording their texts.
    /// </summary>
    static class CyroLioRun
    {
        public static readonly string ExeDir = Path.GetDirectoryName(typeof(STLMerger).Assembly.Location);
        /// <summary>
        /// A machine-wide path shared by every run; the tests back it up and restore it around each
        /// test.
        /// </summary>
        public static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TORDATRA-Medical", "FileGenerator", "Configuration.xml");
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Static, so a value set by one test stays in force until another test changes it.
        /// </summary>
        public static DialogResult Answer = DialogResult.No;

        public static void WriteConfig(string fileOpenType, string country = "Deutschland", string extra = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, "<Configuration><General><Language>de-DE</Language><FileOpenType>" + fileOpenType + "</FileOpenType></General>" +
                Address("Delivery", "Deutschland") + Address("Invoice", country) + extra + "</Configuration>");
        }

        static string Address(string name, string country)
        {
            // Every address is the same except for the country.
            return "<" + name + "><Street>Weg</Street><Number>1</Number><Zip>28000</Zip><City>Bremen</City><State></State><Country>" + country + "</Country></" + name + ">";
        }

        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Call(object form, string method)
        {
            // Invokes an event handler as a click would, with the form as sender and empty
            // arguments, so the method must take (object, EventArgs).
            form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>Main with the arguments; onMerger gets each merge window once. Returns standard output.</summary>
        public static string Main(string[] args, Action<STLMerger> onMerger, Action<SelectAbutment> onAbutment = null)
        {
            Messages.Clear();
            // CustomerGroup is a static field that configuration reads change, so each run starts
            // from General.
            Program.CustomerGroup = Defines.CustomerGroup.General;
            HashSet<Form> seen = new HashSet<Form>();
            Exception failure = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The forms are copied first because closing them changes Application.OpenForms
                // during the loop. seen.Add is false for a form already handed over, so each
                // window reaches its callback only once while the ticks repeat.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        Messages.Add(Field<string>(form, "msgbox_text"));
                        // Setting DialogResult on a modal form closes it, so the code that showed
                        // the box receives Answer.
                        form.DialogResult = Answer;
                    }
                    else if ((form is STLMerger && onMerger != null || form is SelectAbutment && onAbutment != null) && seen.Add(form))
                    {
                        // Outside the tick, so that the timer still answers the boxes the window opens.
                        form.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                if (form is STLMerger)
                                    onMerger((STLMerger)form);
                                else
                                    onAbutment((SelectAbutment)form);
                            }
                            catch (Exception ex)
                            {
                                // Only the first failure is kept. Closing the window lets
                                // Program.Main run on and return, and the failure is then rethrown
                                // wrapped.
                                failure = failure ?? ex;
                                form.Close();
                            }
                        }));
                    }
                }
            };
            timer.Start();
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(old);
                // Disposing the timer stops it from answering boxes that later code opens.
                timer.Dispose();
            }
            if (failure != null)
                throw new Exception("in the merge window", failure);
            return output.ToString();
        }

        /// <summary>A binary STL file: 80-byte header, triangle count, 50 bytes a triangle.</summary>
        public static byte[] Stl(string path, int triangles, int seed)
        {
            // Size is 84 plus 50 per triangle, so 10 triangles give 584 bytes. The whole array is
            // filled at random, then the count is written as four bytes at offset 80 in the
            // machine's byte order.
            byte[] data = new byte[84 + 50 * triangles];
            new Random(seed).NextBytes(data);
            BitConverter.GetBytes(triangles).CopyTo(data, 80);
            File.WriteAllBytes(path, data);
            // CyroLio lists *.stl and opens NAME.STL, one file on Windows: here a link beside it.
            if (path.EndsWith(".stl"))
                TestUtil.Sh("ln -sf '" + Path.GetFileName(path) + "' '" + path.Substring(0, path.Length - 4) + ".STL'");
            return data;
        }
    }
}
