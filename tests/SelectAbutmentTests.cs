/*
 * Exercises the abutment kit dialog both through the program's entry point and by constructing it
 * directly. The constructor saves the program's config file and copies the shipped catalogue
 * aside, and Dispose restores both, so tests may overwrite the catalogue freely. Choose selects a
 * combo box item by its text, which raises the dialog's selection handlers; OkEnabled reads
 * whether OK is currently allowed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.TORDATRA.CyroLio;
using Xunit;

namespace Tests
{
    /// <summary>The abutment kit dialog and its catalogue, TORDATRAAbutmentKit.csv beside the exe.</summary>
    public class SelectAbutmentTests : IDisposable
    {
        /// <summary>
        /// The catalogue is tab-separated; the tests use six fields per line, with the system name
        /// second, the diameter third, the material fourth, the kit ID fifth and the type code
        /// last.
        /// </summary>
        static readonly string Catalogue = Path.Combine(CyroLioRun.ExeDir, "TORDATRAAbutmentKit.csv");
        readonly string folder = TestUtil.NewFolder();

        public SelectAbutmentTests()
        {
            TestUtil.Backup(CyroLioRun.ConfigFile);
            // Overwriting is allowed so a copy left by an aborted run does not stop the test.
            File.Copy(Catalogue, Catalogue + ".shipped", true);
        }

        public void Dispose()
        {
            TestUtil.Restore(CyroLioRun.ConfigFile);
            File.Copy(Catalogue + ".shipped", Catalogue, true);
            File.Delete(Catalogue + ".shipped");
        }

        static void Choose(SelectAbutment dialog, string combo, string item)
        {
            ComboBox box = CyroLioRun.Field<ComboBox>(dialog, combo);
            // IndexOf gives -1 for text not in the list, and SelectedIndex -1 clears the selection
            // instead of failing.
            box.SelectedIndex = box.Items.IndexOf(item);
        }

        static bool OkEnabled(SelectAbutment dialog) { return CyroLioRun.Field<Button>(dialog, "btnOK").Enabled; }

        [Fact]
        public void ThreeShapeAbutmentOpensTheDialogWithItsKitAndTheChoiceIsListed()
        {
            CyroLioRun.WriteConfig("ThreeOX");
            CyroLioRun.Stl(Path.Combine(folder, "Abutments.stl"), 2, 1);
            File.WriteAllText(Path.Combine(folder, "order.3OX"),
                "<DentalContainer xmlns='http://www.3shape.com/dental'><ModelElement><Material>Configuration_22_TORDATRA Zirkon LT</Material><ModelFileName>Abutments.dcm</ModelFileName><TypeIDs>" +
                "<TypeID UNN='3' TypeClass='Abutment' AbutmentKitID='Configuration_22_TORDATRA_AF_STR_BL41_ZR'/>" +
                "<TypeID UNN='14' TypeClass='Abutment' AbutmentKitID='Configuration_22_TORDATRA_AF_STR_BL48_ZR'/></TypeIDs></ModelElement></DentalContainer>");
            // One dialog is expected for each abutment TypeID in the order.
            int dialogs = 0;
            string listing = CyroLioRun.Main(new[] { Path.Combine(folder, "order.3OX") }, null, dialog =>
            {
                dialogs++;
                // The dialog title is the tooth position; UNN 3 shows as 16 and UNN 14 as 26, as
                // the listing below also shows.
                if (dialog.Text == "16")
                {
                    // The kit ID, with its Configuration_22_ prefix removed, preselects the system
                    // and diameter, so OK starts enabled.
                    Assert.Equal("Straumann BL", CyroLioRun.Field<ComboBox>(dialog, "comboBoxSystem").Text);
                    Assert.Equal("4.1", CyroLioRun.Field<ComboBox>(dialog, "comboBoxDurchmesser").Text);
                    Assert.True(OkEnabled(dialog));
                    Choose(dialog, "comboBoxSystem", "Nobel Active");
                    Choose(dialog, "comboBoxDurchmesser", "3.5");
                    // A new system and diameter turn OK off until a material is chosen.
                    Assert.False(OkEnabled(dialog));
                    Choose(dialog, "comboBoxMaterial", "Wirobond C+");
                    Assert.True(OkEnabled(dialog));
                    CyroLioRun.Field<Button>(dialog, "btnOK").PerformClick();
                }
                else
                    CyroLioRun.Field<Button>(dialog, "btnCancel").PerformClick();
            });

            Assert.Equal(2, dialogs);
            // Each entry reads position:kitID[system, diameter, material, shade]; position 16
            // keeps its original kit ID next to the newly chosen values.
            Assert.EndsWith("\t16:TORDATRA_AF_STR_BL41_ZR[Nobel Active, 3.5, Wirobond C+, ] 26:TORDATRA_AF_STR_BL48_ZR[Straumann BL, 4.8, TORDATRA Zirkon LT, ]", listing.Trim());
        }

        [Fact]
        public void LookupTakesTheFirstKitOfIdAndMaterialAndGivesItsTypeCode()
        {
            // The first two lines share kit ID and material, so the expected "First" shows that
            // the earlier line wins.
            File.WriteAllText(Catalogue, "Full\tFirst\t4.1\tWirobond C+\tKIT1\tAF\r\nFull\tSecond\t4.1\tWirobond C+\tKIT1\tAF\r\n" +
                "Duo\tDuoSys\t3.8\tWirobond MI+\tKIT2\tAD\r\nCADBar\tBarSys\t3.8\tWirobond C+\tKIT3\tSB\r\n");
            string type;
            // The lookup constructor strips the Configuration_22_ prefix and returns the type code
            // through its out parameter.
            SelectAbutment lookup = new SelectAbutment("Configuration_22_KIT1", "Wirobond C+", "21", out type);
            Assert.Equal("AF", type);
            Assert.Equal("First", lookup.newKit.SystemName);
            Assert.Equal("21", lookup.newKit.Position);
            new SelectAbutment("KIT2", "Wirobond MI+", "11", out type);
            Assert.Equal("AD", type);
            // A material with extra text after the catalogue material still matches the KIT3 line.
            new SelectAbutment("KIT3", "Wirobond C+ A2", "11", out type);
            Assert.Equal("SB", type);
            // A kit ID whose material does not match gives an empty type code.
            new SelectAbutment("KIT2", "Wirobond C+", "11", out type);
            Assert.Equal("", type);
        }

        [Fact]
        public void CatalogueSkipsLinesWithAnEmptyFieldOrTooFewFields()
        {
            // Only the first line is valid: the second has an empty system name, the third has
            // five fields, and the fourth has an empty last field.
            File.WriteAllText(Catalogue, "Full\tGood\t4.1\tWirobond C+\tK1\tAF\r\nFull\t\t4.1\tWirobond C+\tK2\tAF\r\n" +
                "Full\tShort\t4.1\tWirobond C+\tK3\r\nFull\tNoSupply\t4.1\tWirobond C+\tK4\t\r\n");
            using (SelectAbutment dialog = new SelectAbutment(true, "AF"))
                Assert.Equal(new object[] { "Good" }, CyroLioRun.Field<ComboBox>(dialog, "comboBoxSystem").Items.Cast<object>().ToArray());
        }

        [Fact]
        public void MaterialWithShadesNeedsAShadeBeforeOk()
        {
            using (SelectAbutment dialog = new SelectAbutment(false, "AF"))
            {
                dialog.Show();
                Choose(dialog, "comboBoxSystem", "Straumann BL");
                Choose(dialog, "comboBoxDurchmesser", "4.8");
                Choose(dialog, "comboBoxMaterial", "TORDATRA Zirkon LT");
                // This material has shades, so OK stays off until a shade is chosen.
                Assert.False(OkEnabled(dialog));
                Choose(dialog, "comboBoxFarbe", "LT03");
                Assert.True(OkEnabled(dialog));
                // The kit ID is built from the chosen system, diameter and material.
                Assert.Equal("TORDATRA_AF_STR_BL48_ZR", dialog.newKit.AbutmentKitID);
                Assert.Equal("LT03", dialog.newKit.Farbe);
                // Another system clears the chosen diameter.
                Choose(dialog, "comboBoxSystem", "Nobel Active");
                // Changing the system empties the diameter, which turns OK off again.
                Assert.Equal("", CyroLioRun.Field<ComboBox>(dialog, "comboBoxDurchmesser").Text);
                Assert.False(OkEnabled(dialog));
            }

            // A preset material with shades also waits for the shade, after any diameter.
            using (SelectAbutment dialog = new SelectAbutment(false, "AF") { MaterialSelected = "TORDATRA Zirkon LT", ColorSelected = "" })
            {
                dialog.Show();
                Choose(dialog, "comboBoxSystem", "Straumann BL");
                Choose(dialog, "comboBoxDurchmesser", "4.8");
                Assert.False(OkEnabled(dialog));
                Choose(dialog, "comboBoxFarbe", "LT03");
                Assert.True(OkEnabled(dialog));
            }
        }
    }
}
