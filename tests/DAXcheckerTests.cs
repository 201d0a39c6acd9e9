/*
 * Drives the waiting-files window through reflection: each test builds the form on a fresh temp
 * folder with a file pattern, calls its private timer, list and key handlers directly instead of
 * waiting for real events, and reads the private labels and list box back. The constructor moves
 * the two machine-wide configuration files aside and Dispose puts them back, so each test sees
 * only the configuration files it writes itself. Parallel runs are turned off for the assembly
 * because these files and the test servers are shared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.TORDATRA.DAXchecker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>MainForm as Program creates it: folder and pattern, timer ticks, double-clicks and keys driven here.</summary>
    public class DAXcheckerTests : IDisposable
    {
        /// <summary>
        /// The shared application data folder is machine-wide, so both configuration paths below
        /// hold state that every test class and run touches.
        /// </summary>
        static readonly string Common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TORDATRA-Medical");
        static readonly string TransferConfig = Path.Combine(Common, "FileTransfer", "Configuration.xml");
        static readonly string GeneratorConfig = Path.Combine(Common, "FileGenerator", "Configuration.xml");
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own empty
        /// folder.
        /// </summary>
        readonly string folder = TestUtil.NewFolder();

        public DAXcheckerTests()
        {
            // The backup happens before any test code runs, so tests may delete or overwrite both
            // files freely.
            TestUtil.Backup(TransferConfig);
            TestUtil.Backup(GeneratorConfig);
        }

        public void Dispose()
        {
            TestUtil.Restore(TransferConfig);
            TestUtil.Restore(GeneratorConfig);
        }

        MainForm Start()
        {
            return new MainForm(new[] { folder + "/", "*.dax" });
        }

        static void Call(MainForm form, string method, params object[] args)
        {
            // GetMethod returns null for an unknown name, which fails here with a
            // NullReferenceException; an exception thrown inside the handler arrives wrapped in a
            // TargetInvocationException.
            typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// One call stands for one timer interval; the form itself is passed as the sender.
        /// </summary>
        static void Tick(MainForm form) { Call(form, "myTimer_Tick", form, EventArgs.Empty); }

        static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void WaitingFileFlashesRedUntilItIsGone()
        {
            // With no transfer configuration and no language found, the German texts apply.
            File.Delete(TransferConfig);
            using (MainForm form = Start())
            {
                // The first tick runs with an empty folder, so the "no files" text and white
                // background are expected.
                Tick(form);
                Assert.Equal("Keine Dateien warten auf die", Field<Label>(form, "label1").Text);
                Assert.Equal(Color.White, form.BackColor);

                File.WriteAllText(Path.Combine(folder, "job.dax"), "x");
                Tick(form);
                Assert.Equal("Dateien warten auf die", Field<Label>(form, "label1").Text);
                Assert.Equal("Übertragung zum Server!", Field<Label>(form, "label2").Text);
                Assert.Equal(Color.Red, form.BackColor);
                // While a file waits, each tick swaps the background: red after the second tick,
                // white after the third, red again after the fourth.
                Tick(form);
                Assert.Equal(Color.White, form.BackColor);
                Tick(form);
                Assert.Equal(Color.Red, form.BackColor);

                File.Delete(Path.Combine(folder, "job.dax"));
                // A single tick after the file is gone resets red to white, and the second label
                // ends with a full stop instead of an exclamation mark.
                Tick(form);
                Assert.Equal("Übertragung zum Server.", Field<Label>(form, "label2").Text);
                Assert.Equal(Color.White, form.BackColor);
            }
        }

        [Fact]
        public void DoubleClickListsWaitingFilesAndHidesThemAgain()
        {
            using (MainForm form = Start())
            {
                // A control reports Visible as false while its form is not shown, so the form must
                // be shown for the list box checks to mean anything.
                form.Show();
                ListBox list = Field<ListBox>(form, "listBox1");
                Assert.False(list.Visible);

                // With nothing waiting, the list holds one item, the search path itself.
                Call(form, "ListFiles", form, EventArgs.Empty);
                Assert.True(list.Visible);
                Assert.Equal(folder + "/*.dax", list.Items[0]);
                Call(form, "listBox1_DoubleClick", list, EventArgs.Empty);
                Assert.False(list.Visible);

                File.WriteAllText(Path.Combine(folder, "a.dax"), "x");
                Call(form, "ListFiles", form, EventArgs.Empty);
                Assert.Equal(Path.Combine(folder, "a.dax"), list.Items[0]);
                // Counting from the ListFiles call, four ticks leave the list open and the fifth
                // hides it and clears its items.
                for (int i = 0; i < 4; i++)
                    Tick(form);
                Assert.True(list.Visible);
                Tick(form);
                Assert.False(list.Visible);
                Assert.Empty(list.Items);
            }
        }

        [Fact]
        public void LanguageKeysSwitchTextsAndAreSavedForTheNextStart()
        {
            File.Delete(TransferConfig);
            using (MainForm form = Start())
            {
                // Shift+E switches to English; the title and the saved file change at once, while
                // the label text changes only on the next tick.
                Call(form, "ChangeLanguage", form, new KeyEventArgs(Keys.E | Keys.Shift));
                Tick(form);
                Assert.Equal("No files are waiting for the", Field<Label>(form, "label1").Text);
                Assert.Equal("TORDATRA file transfer", form.Text);
                Assert.Contains("<Language>en-GB</Language>", File.ReadAllText(TransferConfig));

                // A key with no language bound to it changes neither the saved language nor the
                // title.
                Call(form, "ChangeLanguage", form, new KeyEventArgs(Keys.X));
                Assert.Contains("<Language>en-GB</Language>", File.ReadAllText(TransferConfig));
                Assert.Equal("TORDATRA file transfer", form.Text);

                // R works without Shift, so the Shift modifier is not required for every language
                // key.
                Call(form, "ChangeLanguage", form, new KeyEventArgs(Keys.R));
                Assert.Equal("Передача файлов TORDATRA", form.Text);
            }
            // A new form reads the language saved by the previous one.
            using (MainForm form = Start())
            {
                Tick(form);
                Assert.Equal("Нет файлов, ожидающих", Field<Label>(form, "label1").Text);
            }
        }

        [Fact]
        public void LanguageComesFromFileGeneratorWhenFileTransferHasNone()
        {
            File.Delete(TransferConfig);
            Directory.CreateDirectory(Path.GetDirectoryName(GeneratorConfig));
            // This is the minimal layout the reader accepts: Language under General under
            // Configuration.
            File.WriteAllText(GeneratorConfig, "<Configuration><General><Language>fr-FR</Language></General></Configuration>");
            using (MainForm form = Start())
                Assert.Equal("Transfert de fichiers TORDATRA", form.Text);
            // The start saved the language where the next start looks first.
            Assert.Contains("<Language>fr-FR</Language>", File.ReadAllText(TransferConfig));
        }

        [Fact]
        public void FileTransferConfigurationWinsAndAMissingLanguageKeepsGerman()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GeneratorConfig));
            File.WriteAllText(GeneratorConfig, "<Configuration><General><Language>fr-FR</Language></General></Configuration>");
            File.WriteAllText(TransferConfig, "<Configuration><General><Language>it-IT</Language></General></Configuration>");
            // When both files name a language, the transfer configuration's language is used.
            using (MainForm form = Start())
                Assert.Equal("Trasferimento file TORDATRA", form.Text);

            // A General element without a Language element falls back to German, even though the
            // generator file still names French.
            File.WriteAllText(TransferConfig, "<Configuration><General/></Configuration>");
            using (MainForm form = Start())
                Assert.Equal("TORDATRA Dateiübertragung", form.Text);
        }
    }
}
