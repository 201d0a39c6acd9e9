/*
 * Exercises CyroLio through Program.Main and its own classes. Merge tests fill the merge window's
 * private source and target fields by reflection and press its buttons; listing tests check the
 * tab-separated lines Main prints for STL, order and construction-info input. The rest check the
 * counter rules, configuration reading, tooth number translation and the viewer start. The
 * constructor backs up and deletes the shared configuration file, and Dispose restores it and
 * deletes any merge rules file written beside the exe.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.TORDATRA.CyroLio;
using Xunit;

namespace Tests
{
    /// <summary>CyroLio's jobs through Program.Main and the real classes.</summary>
    public class CyroLioTests : IDisposable
    {
        readonly string folder = TestUtil.NewFolder();
        readonly string rules = Path.Combine(CyroLioRun.ExeDir, "TORDATRAMerger.xml");

        public CyroLioTests()
        {
            TestUtil.Backup(CyroLioRun.ConfigFile);
            File.Delete(CyroLioRun.ConfigFile);
        }

        public void Dispose()
        {
            TestUtil.Restore(CyroLioRun.ConfigFile);
            File.Delete(rules);
        }

        string In(string name) { return Path.Combine(folder, name); }

        static void SetSource(STLMerger merger, int slot, string file)
        {
            CyroLioRun.Field<TextBox[]>(merger, "SourceFileBox")[slot].Text = file;
            CyroLioRun.Field<ArrayList>(merger, "AnzEingabeDateien")[slot] = 1;
        }

        static void Target(STLMerger merger, string folder, string name)
        {
            // The folder text ends with a slash because the window joins the two boxes. The output
            // comes out with an upper-case .STL extension, so both.stl is written as both.STL.
            CyroLioRun.Field<TextBox>(merger, "textBox10").Text = folder + "/";
            CyroLioRun.Field<TextBox>(merger, "textBox9").Text = name;
        }

        [Fact]
        public void FreeMergeWritesAllTrianglesBehindOneHeader()
        {
            byte[] a = CyroLioRun.Stl(In("upper.stl"), 10, 1), b = CyroLioRun.Stl(In("lower.stl"), 7, 2);
            CyroLioRun.Main(new string[0], merger =>
            {
                // Slots 0 and 2 are used, so filled slots need not follow each other.
                SetSource(merger, 0, In("upper.stl"));
                SetSource(merger, 2, In("lower.stl"));
                Target(merger, folder, "both.stl");
                CyroLioRun.Call(merger, "btnMerge_Click");
            });

            byte[] merged = File.ReadAllBytes(In("both.STL"));
            // 10 + 7 triangles give 84 + 17 × 50 = 934 bytes.
            Assert.Equal(84 + 17 * 50, merged.Length);
            // The first 56 header bytes come from the first source, and the 80-byte header ends
            // with the version text.
            Assert.Equal(a.Take(56), merged.Take(56));
            Assert.EndsWith("CyroLio Version " + Application.ProductVersion, System.Text.Encoding.ASCII.GetString(merged, 0, 80));
            Assert.Equal(17, BitConverter.ToInt32(merged, 80));
            Assert.Equal(a.Skip(84).Concat(b.Skip(84)), merged.Skip(84));
            // The resulting path is kept in a static field, with backslashes turned into slashes
            // before comparing.
            Assert.Equal(In("both.STL"), Program.MergerKompletteSTL.Replace('\\', '/'));
        }

        [Fact]
        public void MergeWindowAsksForSourcesAndBeforeOverwritingAndCancelEnds()
        {
            CyroLioRun.Stl(In("one.stl"), 3, 3);
            File.WriteAllText(In("old.STL"), "keep");
            bool cancelled = false;
            CyroLioRun.Answer = DialogResult.No;
            CyroLioRun.Main(new string[0], merger =>
            {
                // A click with no source shows the first message. With old.STL already there and
                // Answer No, the overwrite question is shown, the file keeps its text and the name
                // box is cleared.
                CyroLioRun.Call(merger, "btnMerge_Click");
                SetSource(merger, 0, In("one.stl"));
                Target(merger, folder, "old.stl");
                CyroLioRun.Call(merger, "btnMerge_Click");
                Assert.Equal("", CyroLioRun.Field<TextBox>(merger, "textBox9").Text);
                CyroLioRun.Call(merger, "btnCancel_Click");
                cancelled = true;
            });

            Assert.True(cancelled);
            Assert.Equal(new[] { "Bitte mindestens eine Eingabedatei und eine Ausgabedatei wählen.", "Die Ausgabedatei existiert bereits. Soll sie überschrieben werden?" }, CyroLioRun.Messages);
            Assert.Equal("keep", File.ReadAllText(In("old.STL")));
            // Cancel marks the application to exit and leaves no merged path.
            Assert.True(MainFormManager.ToExitApplication);
            Assert.Equal("", Program.MergerKompletteSTL);

            // A window made without a model ID opens with its eight empty slots.
            using (STLMerger empty = new STLMerger(new string[0]))
                Assert.Equal(8, CyroLioRun.Field<TextBox[]>(empty, "SourceFileBox").Length);
        }

        [Fact]
        public void StlJobGroupsFilesByCounterAndMergesEachGroup()
        {
            // Job_aN and Job_bN share the counter N. Each pair (N = 1 and N = 2) opens one window
            // with two sources, while Job_a3 is listed alone with count 0. The existing
            // _TORDATRAMerge file is never among the sources.
            foreach (string name in new[] { "Job_a1", "Job_b1", "Job_a2", "Job_b2", "Job_a3" })
                CyroLioRun.Stl(In(name + ".stl"), 4, name.GetHashCode());
            CyroLioRun.Stl(In("Job_a1_TORDATRAMerge.stl"), 8, 9);
            int windows = 0;
            string listing = CyroLioRun.Main(new[] { In("Job_a1.stl") }, merger =>
            {
                windows++;
                string[] sources = CyroLioRun.Field<TextBox[]>(merger, "SourceFileBox").Select(t => Path.GetFileName(t.Text.Replace('\\', '/'))).Where(t => t != "").ToArray();
                Assert.Equal(2, sources.Length);
                // Names the output after the first source; the listing then shows it with .STL.
                CyroLioRun.Field<TextBox>(merger, "textBox9").Text = sources[0].Replace(".STL", "_merged.stl");
                CyroLioRun.Call(merger, "btnMerge_Click");
            });

            string[] lines = listing.Trim().Split('\n').Select(l => l.Replace('\\', '/').TrimEnd()).ToArray();
            Assert.Equal(2, windows);
            Assert.Equal(new[] {
                "dummy_0\t\t" + In("Job_a1_merged.STL") + "\t2",
                "dummy_1\t\t" + In("Job_a2_merged.STL") + "\t2",
                "dummy_2\t\t" + In("Job_a3.STL") + "\t0" }, lines);
            // Two 4-triangle files give 84 + 8 × 50 = 484 bytes.
            Assert.Equal(84 + 8 * 50, new FileInfo(In("Job_a2_merged.STL")).Length);
        }

        [Fact]
        public void MergeRuleNamesTheTargetSoNoWindowOpens()
        {
            foreach (string name in new[] { "Case_u1", "Case_d1", "Case_u2" })
                CyroLioRun.Stl(In(name + ".stl"), 5, name.GetHashCode());
            // With a rule whose exist and valid lists both hold u and d, Case_u1 and Case_d1 are
            // merged without a window into Case_u1_TORDATRAMerge.STL: 5 + 5 triangles give 84 +
            // 500 = 584 bytes.
            File.WriteAllText(rules, "<TORDATRAMerger><Object name='MainObject'><Object name='Rule'>" +
                "<Property name='Merge_Description' value='upper and die'/><Property name='PosCounter' value='0'/>" +
                List("ExistList", "u", "d") + List("ValidList", "u", "d") + "</Object></Object></TORDATRAMerger>");
            int windows = 0;
            string listing = CyroLioRun.Main(new[] { In("Case_u1.stl") }, merger => windows++);

            Assert.Equal(0, windows);
            Assert.Contains("\t" + In("Case_u1_TORDATRAMerge.STL") + "\t2\t", listing.Replace('\\', '/'));
            Assert.Equal(84 + 10 * 50, new FileInfo(In("Case_u1_TORDATRAMerge.STL")).Length);
        }

        static string List(string name, params string[] values)
        {
            return "<Object name='" + name + "'><List name='Items'>" +
                string.Concat(values.Select(v => "<Object name='Item'><Property name='Value' value='" + v + "'/></Object>")) + "</List></Object>";
        }

        /// <summary>
        /// The counters that the STL name gives when the STL lies in a folder named after a 3Shape
        /// order (the folder path's last '\\' part), as "next last prev" positions. Run in a Mono
        /// without MONO_IOMAP, which keeps the '\\' in the path as Windows does.
        /// </summary>
        string Counters(string order, string stl)
        {
            // The orders folder name ends in a backslash, an ordinary name character on Linux, so
            // "lab\Order1" is one folder whose last backslash part is the order name.
            string orders = folder + "/lab\\", dir = orders + order;
            // The script, passed on the child's standard input, creates the empty STL, makes a
            // DentalContainer with its non-public constructor, calls GetJobData and prints the
            // three private counters on one line; the doubled braces are format escapes.
            string script = string.Format("using System.IO;\nDirectory.CreateDirectory(@\"{0}\"); File.WriteAllText(@\"{0}/{1}.stl\", \"\"); " +
                "var t = System.Reflection.Assembly.LoadFrom(@\"{3}\").GetType(\"com.TORDATRA.CyroLio.DentalContainer\"); var job = Activator.CreateInstance(t, true); " +
                "t.GetMethod(\"GetJobData\").Invoke(job, new object[] {{ @\"{0}/{1}.stl\", @\"{2}\" }}); " +
                "Func<string, object> f = n => t.GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(job); " +
                "Console.WriteLine(f(\"iPosCounterNext\") + \" \" + f(\"iPosCounterLast\") + \" \" + f(\"iPosCounterPrev\"));",
                dir, stl, orders, typeof(DentalContainer).Assembly.Location);
            ProcessStartInfo start = new ProcessStartInfo("csharp") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables.Remove("MONO_IOMAP");
            using (Process csharp = Process.Start(start))
            {
                csharp.StandardInput.WriteLine(script);
                csharp.StandardInput.Close();
                string output = csharp.StandardOutput.ReadToEnd();
                csharp.WaitForExit();
                // Only the first output line is the result.
                return output.Split('\n')[0];
            }
        }

        [Fact]
        public void OrderFolderStemGivesTheCounters()
        {
            // The next counter is looked for behind the stem, not at the same digit inside it.
            Assert.Equal("7 0 5", Counters("Order1", "Order1_1"));
            // A name without digits has no last counter.
            Assert.Equal("11 0 0", Counters("Order", "Order_Upper"));
            // A dot at index 3 with a longer folder name: the stem comes from the name itself.
            Assert.Equal("0 0 5", Counters("LongOrderName", "abc.x"));
        }

        [Fact]
        public void ThreeShapeOrderListsFdiTeethMaterialsAndShades()
        {
            // The country Schweiz is written for the invoice address, and the listing is read from
            // order.3OX.
            CyroLioRun.WriteConfig("ThreeOX", country: "Schweiz");
            CyroLioRun.Stl(In("Model_A2.stl"), 2, 1);
            CyroLioRun.Stl(In("Bridge.stl"), 2, 2);
            File.WriteAllText(In("order.3OX"),
                "<DentalContainer xmlns='http://www.3shape.com/dental'><Order><ThreeShapeOrderNo>77</ThreeShapeOrderNo><Patient_LastName>Muster</Patient_LastName></Order>" +
                "<ModelElement><ModelElementIndex>0</ModelElementIndex><Material>Configuration_22_TORDATRA Zirkon LT</Material><Color>Color2</Color><ModelFileName>Model A2.dcm</ModelFileName>" +
                "<TypeIDs><TypeID UNN='3' TypeClass='Crown' TypeID='x'/><TypeID UNN='30' TypeClass='Pontic' TypeID='y'/></TypeIDs></ModelElement>" +
                "<ModelElement><Material>Wirobond C+</Material><Color>Color2</Color><ModelFileName>Bridge.dcm</ModelFileName>" +
                "<TypeIDs><TypeID UNN='17' TypeClass='Coping' TypeID='z'/><TypeID UNN='9' TypeClass='Gingiva' TypeID='g'/></TypeIDs></ModelElement>" +
                "<ModelElement><Material>Wirobond C+</Material><ModelFileName/></ModelElement></DentalContainer>");

            // The expected lines show UNN 3, 30 and 17 becoming FDI 16, 46 and 38 with letters for
            // their classes. The material loses its prefix and gains A2 from Color2 in the first
            // element only, and "Model A2.dcm" maps to Model_A2.stl. The gingiva tooth and the
            // element without a model file give nothing.
            string[] lines = CyroLioRun.Main(new[] { In("order.3OX") }, null).Trim().Replace("\r", "").Replace('\\', '/').Split('\n');

            Assert.Equal(new[] {
                "&&&3OX&&&\tTORDATRA Zirkon LT A2\t" + In("Model_A2.stl") + "\t0\t16:K 46:BM",
                "&&&3OX&&&\tWirobond C+\t" + In("Bridge.stl") + "\t0\t38:KM" }, lines);
            Assert.Equal("Muster", Program.DentContainer.PatientLastName);
        }

        [Fact]
        public void ExocadJobListsItsPartsOrSaysWhatIsMissing()
        {
            CyroLioRun.WriteConfig("ConstructionInfo");
            CyroLioRun.Stl(In("crown_21.stl"), 2, 1);
            File.WriteAllText(In("job.constructionInfo"),
                "<ConstuctionInfo><Teeth><Tooth><Number>21</Number><ReconstructionType>Crown</ReconstructionType></Tooth></Teeth>" +
                "<ConstructionFileList><ConstructionFile><Filename>crown_21.stl</Filename><Material>TORDATRA Zirkon LT</Material><PartType>Crown</PartType>" +
                "<ToothNumbers><int>21</int></ToothNumbers></ConstructionFile></ConstructionFileList></ConstuctionInfo>");

            // Without the dentalProject file beside it, Main only shows the missing-file message.
            CyroLioRun.Main(new[] { In("job.constructionInfo") }, null);
            Assert.Equal(new[] { "Missing file: dentalProject" }, CyroLioRun.Messages);

            File.WriteAllText(In("job.dentalProject"),
                "<Treatment><Patient><PatientId>P1</PatientId><PatientName>Muster</PatientName></Patient><Fast_Lane>---</Fast_Lane>" +
                "<Teeth><Tooth><Number>21</Number><Color>A3</Color></Tooth></Teeth></Treatment>");
            string listing = CyroLioRun.Main(new[] { In("job.constructionInfo") }, null).Replace('\\', '/');

            // The tooth colour A3 from the dentalProject file is added to the material, and a
            // Fast_Lane of "---" gives Normal importance.
            Assert.Equal("&&&EXOCAD&&&\tTORDATRA Zirkon LT A3\t" + In("crown_21.stl") + "\t0\t21:Crown", listing.Trim());
            Assert.Equal("Normal", Program.DentContainer.OrderImportance);

            // Without a patient ID, a second info file does not repeat the name.
            File.WriteAllText(In("job.dentalProject"), "<Treatment><Patient><PatientName>Muster</PatientName><PatientFirstName>Max</PatientFirstName></Patient></Treatment>");
            File.WriteAllText(In("job.modelInfo"), "<ModelInfo/>");
            // With a modelInfo file and no patient ID, the name is last name and first name joined
            // by two spaces.
            CyroLioRun.Main(new[] { In("job.constructionInfo") }, null);
            Assert.Equal("Muster  Max", Program.DentContainer.PatientLastName);
        }

        [Fact]
        public void VisCamViewerGetsTheChosenFile()
        {
            string log = Path.Combine(CyroLioRun.ExeDir, "VisCAMViewer.log");
            File.Delete(log);
            string previous = Environment.CurrentDirectory;
            // The viewer is started from the exe folder, so the current directory is switched
            // there and restored afterwards.
            Environment.CurrentDirectory = CyroLioRun.ExeDir;
            try
            {
                Program.StarteVisCAMViewer(In("scan 1.stl"));
                // Polls every 100 ms for up to 10 s; the log must hold the whole path, space
                // included, as one argument.
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
            Assert.Equal(In("scan 1.stl"), File.ReadAllText(log).Trim());
        }

        [Fact]
        public void ConfigurationSetsCustomerGroupAndHiddenMaterials()
        {
            Program.CustomerGroup = Defines.CustomerGroup.General;
            // The first material of the full list is hidden through HideMaterials and must be
            // missing from the list given with false; the country Deutschland gives the
            // Deutschland group.
            CyroLioRun.WriteConfig("STL", extra: "<HideMaterials><HideMaterial>" + Defines.GetMaterialList(true)[0] + "</HideMaterial></HideMaterials>");
            Assert.True(new Configuration().ReadConfiguration());
            Assert.Equal(Defines.CustomerGroup.Deutschland, Program.CustomerGroup);
            Assert.Equal(FileOpenType.STL, Program.ProgramConfig.FileOpenType);
            Assert.DoesNotContain(Defines.GetMaterialList(true)[0], Defines.GetMaterialList(false));

            // Set to USA first, so that a Canada result shows the read changed the group.
            Program.CustomerGroup = Defines.CustomerGroup.USA;
            CyroLioRun.WriteConfig("ThreeOX", country: "Canada");
            Assert.True(new Configuration().ReadConfiguration());
            Assert.Equal(Defines.CustomerGroup.Canada, Program.CustomerGroup);
            Program.CustomerGroup = Defines.CustomerGroup.General;
        }

        [Fact]
        public void ConfigurationReadFailsOnMissingParts()
        {
            File.Delete(CyroLioRun.ConfigFile);
            Assert.False(new Configuration().ReadConfiguration());
            // After the failed read, FileOpenType is STL.
            Assert.Equal(FileOpenType.STL, Program.ProgramConfig.FileOpenType);

            // Each of these reads fails: no General block or addresses, a Delivery block alone, an
            // Invoice block without Country, and XML that does not parse.
            File.WriteAllText(CyroLioRun.ConfigFile, "<Configuration><Labs><Lab><Company>x</Company></Lab></Labs></Configuration>");
            Assert.False(new Configuration().ReadConfiguration());
            File.WriteAllText(CyroLioRun.ConfigFile, "<Configuration><Delivery/></Configuration>");
            Assert.False(new Configuration().ReadConfiguration());
            CyroLioRun.WriteConfig("ConstructionInfo");
            File.WriteAllText(CyroLioRun.ConfigFile, File.ReadAllText(CyroLioRun.ConfigFile).Replace("<Country>Deutschland</Country></Invoice>", "</Invoice>"));
            Assert.False(new Configuration().ReadConfiguration());
            File.WriteAllText(CyroLioRun.ConfigFile, "<Configuration>");
            Assert.False(new Configuration().ReadConfiguration());
        }

        [Fact]
        public void UniversalToothNumbersBecomeFdi()
        {
            MethodInfo translate = typeof(DentalContainer).GetMethod("TranslateUNNtoFDI", BindingFlags.NonPublic | BindingFlags.Static);
            Func<int, int> fdi = unn => (int)translate.Invoke(null, new object[] { unn });
            // UNN 1 to 16 give 18 down to 11 and 21 up to 28, UNN 17 to 32 give 38 down to 31 and
            // 41 up to 48; 0 and -1 both give 0.
            Assert.Equal(new[] { 18, 11, 21, 28, 38, 31, 41, 48, 0, 0 }, new[] { 1, 8, 9, 16, 17, 24, 25, 32, 0, -1 }.Select(fdi));
        }
    }
}
