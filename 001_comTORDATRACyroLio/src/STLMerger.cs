/*
 * Lets a user pick several binary STL files, or the sub-STLs of a model fetched from
 * Program.DentContainer, and joins their triangles into one binary STL. Each source slot is a
 * read-only text box paired with a 0/1 marker in AnzEingabeDateien, and the browse and delete
 * buttons update both together. Every chosen source moves the output folder (textBox10) to its own
 * folder; the first slot also sets a default output name (textBox9). MergeNow takes the header
 * from the first existing source, copies every source's triangle records in slot order, then
 * writes the summed triangle count at offset 80. If the constructor gets a model id that has a
 * master STL, it fills the slots and merges at once, without user input.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace com.TORDATRA.CyroLio
{
    /// <summary>
    /// STLMerger fügt mehrere STL Files zu einem gemeinsamen STL File zusammen
    /// </summary>
    public partial class STLMerger : Form
    {
        /// <summary>
        /// Looks up the form's display strings (group titles, button captions, messages) by key
        /// from the CyroLio.Resource resources of the executing assembly.
        /// </summary>
        private System.Resources.ResourceManager rm = new System.Resources.ResourceManager("CyroLio.Resource", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Holds one boxed int per source slot: 1 when the matching SourceFileBox holds a chosen
        /// file, 0 when it is empty. btnMerge_Click sums these markers, so every change to a box's
        /// text is paired with a change here.
        /// </summary>
        private ArrayList AnzEingabeDateien = new ArrayList();
        /// <summary>
        /// Static, so the 3D viewer checkbox state carries over to the next STLMerger created in
        /// the same process; SetSourceFile(int) reads it before starting the viewer.
        /// </summary>
        static bool bWithViscam = true;
        /// <summary>
        /// Static backing field of KompletteSTL.
        /// </summary>
        static string strKompletteSTL;
        /// <summary>
        /// Static; holds the model element id taken from the first command-line argument, or is
        /// empty.
        /// </summary>
        static string strModelElementID;

        private System.Windows.Forms.Button btnSource8;
        private System.Windows.Forms.Button btnSource7;
        private System.Windows.Forms.Button btnSource6;
        private System.Windows.Forms.Button btnSource5;
        private System.Windows.Forms.Button btnSource4;
        private System.Windows.Forms.Button btnSource3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnSource2;
        private System.Windows.Forms.Button btnSource1;
        private System.Windows.Forms.Button btnTarget;
        private System.Windows.Forms.TextBox textBox9;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Merge Button
        /// </summary>
        private System.Windows.Forms.Button btnMerge;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox textBox10;
        /// <summary>
        /// Read-only text boxes that show the source paths, built in code rather than by the
        /// designer. Slot i pairs with btnSource(i+1) and btnDelete(i+1). The constructor may
        /// replace this array with one sized to the model's sub-STL count.
        /// </summary>
        private TextBox[] SourceFileBox = new TextBox[8];
        private Button btnDelete8;
        private Button btnDelete7;
        private Button btnDelete6;
        private Button btnDelete5;
        private Button btnDelete4;
        private Button btnDelete3;
        private Button btnDelete2;
        private Button btnDelete1;
        private CheckBox VisCAM_Viewer;



        /// <summary>
        /// Initialisierung der Views
        /// </summary>
        /// <param name="args">Parameter aus der Commandozeile, beim Starten von CyroLio </param>
        public STLMerger(string[] args)
        {
            // Both result paths are cleared first, so a caller does not see an earlier merge's
            // output if this run is cancelled.
            KompletteSTL = "";
            Program.MergerKompletteSTL = "";
            strModelElementID = "";
            if (args != null && args.Length != 0 && args[0] != null)
                strModelElementID = args[0];
            // When a model id other than DUMMY has a master STL, one slot is made per sub-STL of
            // that model. Otherwise the default of 8 slots stays.
            if (strModelElementID.Trim().ToUpper() != "DUMMY" && Program.DentContainer.GetModelMasterSTL(strModelElementID) != "")
            {
                //In den SubSTL können es schon mehr als 8 sein, also muss die Box dynamisch angepasst werden
                //Die 8 ist jetzt nur eine Standardgröße für Fälle wo es keine SubSTLs gibt
                int iSubFilesAnzahl = Program.DentContainer.GetModelSubSTLs(strModelElementID).Length;
                SourceFileBox = new TextBox[iSubFilesAnzahl];
                AnzEingabeDateien.Capacity = iSubFilesAnzahl;
            }
            else
            {
                AnzEingabeDateien.Capacity = 8;
            }
            // Fills the list with 0 markers up to the capacity just set, so AnzEingabeDateien[i]
            // can be assigned by index. ArrayList indexing only reaches Count, not Capacity.
            for (int i = 0; i < AnzEingabeDateien.Capacity; i++)
            {
                AnzEingabeDateien.Add(0);
            }

            // Rows are 47 pixels apart, starting at 19, to match the designer's button rows. For
            // example, slot 2 lands at 19 + 2*47 = 113, the same height as btnSource3 and
            // btnDelete3.
            int intTopPos1 = 19;
            for (int i = 0; i < SourceFileBox.Length; i++)
            {
                SourceFileBox[i] = new TextBox();

                SourceFileBox[i].Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom
            | AnchorStyles.Left)
            | AnchorStyles.Right);
                SourceFileBox[i].Location = new System.Drawing.Point(17, intTopPos1 + i * 47);
                SourceFileBox[i].Name = "textBox" + Convert.ToString(i+1);
                SourceFileBox[i].ReadOnly = true;
                SourceFileBox[i].Size = new System.Drawing.Size(554, 20);
                SourceFileBox[i].TabIndex = i;
            }            
            // The boxes are created before the designer code but can only be added after it,
            // because groupBox1 is first created inside InitializeComponent.
            InitializeComponent();
            // Add controls to group box.
            for (int i = 0; i < SourceFileBox.Length; i++)
            {
                groupBox1.Controls.Add(SourceFileBox[i]);
            }
            // Restores the viewer checkbox from the static flag, so the user's last choice
            // survives reopening the form.
            VisCAM_Viewer.Checked = bWithViscam;
            // Replaces the German captions set by the designer with localized resource strings.
            groupBox1.Text = rm.GetString("EingabeDateien");
            groupBox2.Text = rm.GetString("AusgabeDatei");
            btnCancel.Text = rm.GetString("Abbrechen");
            btnSource1.Text = rm.GetString("Durchsuchen");
            btnSource2.Text = rm.GetString("Durchsuchen");
            btnSource3.Text = rm.GetString("Durchsuchen");
            btnSource4.Text = rm.GetString("Durchsuchen");
            btnSource5.Text = rm.GetString("Durchsuchen");
            btnSource6.Text = rm.GetString("Durchsuchen");
            btnSource7.Text = rm.GetString("Durchsuchen");
            btnSource8.Text = rm.GetString("Durchsuchen");
            btnTarget.Text = rm.GetString("Durchsuchen");
            //Wird eine Parameterdatei gefunden
            if (args != null && args.Length != 0 && args[0] != null)
            {
                strModelElementID = args[0];
                // Sub-STLs fill the slots in order and each filled slot is marked 1. Any sub-STLs
                // beyond the number of slots are ignored.
                string[] strSubFiles = Program.DentContainer.GetModelSubSTLs(strModelElementID);
                for (int i = 0; i < strSubFiles.Length && i < SourceFileBox.Length; i++)
                {
                    SourceFileBox[i].Text = strSubFiles[i];
                    AnzEingabeDateien[i] = 1;
                }
                textBox9.Text = Program.DentContainer.GetModelMasterSTL(strModelElementID); // verwendet Program.DentContainer

                // With a master STL, its path is split into the folder (textBox10, with a trailing
                // backslash) and the file name (textBox9). MergeNow joins this same pair back into
                // the target path.
                if (textBox9.Text != "")
                {
                    textBox10.Text = Path.GetDirectoryName(Program.DentContainer.GetModelMasterSTL(strModelElementID)) + @"\";  // verwendet Program.DentContainer
                    textBox9.Text = Path.GetFileName(Program.DentContainer.GetModelMasterSTL(strModelElementID)); // verwendet Program.DentContainer
                }
                else
                {
                    // Without a master, the target name is derived from the first source:
                    // scan\jaw.stl gives folder scan\ and name jaw_TORDATRAMerge.stl. If that file
                    // already exists, the name is left blank so the user has to choose one.
                    if (SourceFileBox[0].Text != "")
                    {
                        String strKompPath = Path.GetDirectoryName(SourceFileBox[0].Text);
                        String strKompName = Path.GetFileNameWithoutExtension(SourceFileBox[0].Text);
                        textBox10.Text = strKompPath + @"\";
                        textBox9.Text = strKompName + "_TORDATRAMerge.stl";
                        FileInfo fi = new FileInfo(textBox10.Text + textBox9.Text);
                        if (fi.Exists)
                            textBox9.Text = "";
                    }
                }
                // For a real model with a master STL, the merge runs straight from the constructor
                // with Merge and Cancel disabled, and MergeNow then closes the form.
                if (args[0].Trim().ToUpper() != "DUMMY")
                {
                    if (Program.DentContainer.GetModelMasterSTL(strModelElementID) != "")
                    {
                        btnCancel.Enabled = false;
                        btnMerge.Enabled = false;
                        MergeNow();
                    }
                }
            }
        }


        #region Durchsuchen Button Events

        /// <summary>
        /// After the first slot is chosen, the default target name is rebuilt from it. It is
        /// checked against the folder SetSourceFile just put into textBox10 and blanked if such a
        /// file exists.
        /// </summary>
        private void btnSource1_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(0);
            if (SourceFileBox[0].Text != "")
            {
                string strKompName = Path.GetFileNameWithoutExtension(SourceFileBox[0].Text);
                textBox9.Text = strKompName + "_TORDATRAMerge.stl";
                FileInfo fi = new FileInfo(textBox10.Text + textBox9.Text);
                if (fi.Exists)
                    textBox9.Text = "";
            }
        }

        private void btnSource2_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(1);
        }

        private void btnSource3_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(2);
        }

        private void btnSource4_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(3);
        }

        private void btnSource5_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(4);
        }

        private void btnSource6_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(5);
        }

        private void btnSource7_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(6);
        }

        private void btnSource8_Click(object sender, System.EventArgs e)
        {
            SetSourceFile(7);
        }

        /// <summary>
        /// Fills slot iPos from the file dialog and keeps its 0/1 marker in step; a cancelled
        /// dialog empties the slot. A chosen file also becomes the output folder and, if the viewer
        /// flag is set, is opened in the viewer.
        /// </summary>
        private void SetSourceFile(int iPos)
        {
            SourceFileBox[iPos].Text = SetSourceFile(true);
            if (SourceFileBox[iPos].Text == "")
            {
                AnzEingabeDateien[iPos] = 0;
                return;
            }
            else
            {
                AnzEingabeDateien[iPos] = 1;
            }
            textBox10.Text = Path.GetDirectoryName(SourceFileBox[iPos].Text) + @"\";
            if (bWithViscam)
            {
                //Starten des Viewers
                Program.StarteVisCAMViewer(SourceFileBox[iPos].Text);
            }
        }

        private void btnTarget_Click(object sender, System.EventArgs e)
        {
            textBox9.Text = SetSourceFile(false);
            if (textBox9.Text != "")
            {
                // Only the chosen name is kept, with its extension forced to .STL. It is joined to
                // the folder already in textBox10, not to the folder picked in the dialog.
                textBox9.Text = Path.GetFileNameWithoutExtension(textBox9.Text) + ".STL";
                FileInfo fi = new FileInfo(textBox10.Text + textBox9.Text);
                if (fi.Exists)
                {
                    //Doppeltes File löschen
                    DialogResult result;
                    result = MessageBox.Show(this, rm.GetString("AusgabeDateiExistiert"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result != DialogResult.Yes)
                    {
                        textBox9.Text = "";
                        return;
                    }
                    else
                    {
                        //Liste vorsichtshalber durchsuchen
                        string strFind = fi.FullName.ToUpper();
                        // Confirming an overwrite also clears any source slot that names the same
                        // path, compared case-insensitively. This matters because MergeNow deletes
                        // the existing target before it reads the sources.
                        for (int i = 0; i < SourceFileBox.Length; i++)
                        {
                            if (strFind == SourceFileBox[i].Text.ToUpper())
                            {
                                SourceFileBox[i].Text = "";
                                AnzEingabeDateien[i] = 0;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Cancel Merge Button Events
        /// <summary>
        /// Flags the application to exit before closing; the result paths stay empty, as the
        /// constructor set them.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            MainFormManager.ToExitApplication = true;
            this.Close();
        }

        private void btnMerge_Click(object sender, System.EventArgs e)
        {
            // Counts the marked slots among the first eight markers. At least one source, plus a
            // target folder and name, is needed to go on.
            int iEingabeCount = 0;
            for (int i = 0; i < 8; i++)
            {
                iEingabeCount = iEingabeCount + (int)AnzEingabeDateien[i];
            }

            if (iEingabeCount < 1 || textBox9.Text == "" || textBox10.Text == "")
            {
                MessageBox.Show(rm.GetString("ZuWenigMergeDateien"));
                return;
            }
            // Forces the .STL extension before the existence check, so out.stl becomes out.STL.
            // The overwrite prompt and source-slot cleanup then follow as in btnTarget_Click.
            textBox9.Text = Path.GetFileNameWithoutExtension(textBox9.Text) + ".STL";
            FileInfo fi = new FileInfo(textBox10.Text + textBox9.Text);
            if (fi.Exists)
            {
                //Doppeltes File löschen
                DialogResult result;
                result = MessageBox.Show(this, rm.GetString("AusgabeDateiExistiert"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    textBox9.Text = "";
                    return;
                }
                else
                {
                    //Liste vorsichtshalber durchsuchen
                    string strFind = fi.FullName.ToUpper();
                    for (int i = 0; i < SourceFileBox.Length; i++)
                    {
                        if (strFind == SourceFileBox[i].Text.ToUpper())
                        {
                            SourceFileBox[i].Text = "";
                            AnzEingabeDateien[i] = 0;
                        }
                    }
                }
            }
            MergeNow();
        }
        #endregion

        /// <summary>
        /// Shows an STL file dialog that starts in the current output folder and returns the chosen
        /// path, or an empty string on cancel. Sources pass true, so the file must exist; the
        /// target passes false, so a new name can be typed.
        /// </summary>
        private string SetSourceFile(bool bMustExist)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (textBox10.Text != "")
            {
                openFileDialog.InitialDirectory = textBox10.Text;
            }
            openFileDialog.Filter = "stl files (*.stl)|*.stl";
            openFileDialog.CheckFileExists = bMustExist;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                return openFileDialog.FileName;
            }

            return "";
        }

        #region BinaryWrite
        /// <summary>
        /// Builds the 80-byte binary STL header from the first 80 - n bytes of the source header
        /// followed by the n characters of the version text (one byte each for ASCII under
        /// BinaryWriter's default UTF-8). A 23-character text, for example, keeps 57 source bytes,
        /// so Header must hold at least 80 - n bytes. The trailing Int32 zero reserves the 4-byte
        /// triangle count at offset 80.
        /// </summary>
        public void WriteHeader(BinaryWriter bw, byte[] Header)
        {
            string strA = "CyroLio Version " + Application.ProductVersion;
            bw.Write(Header, 0, 80 - strA.Length);
            bw.Write(strA.ToCharArray(), 0, strA.Length);
            bw.Write(0);
        }
        #endregion
        /// <summary>
        /// Actually merges files together
        /// </summary>
        public void MergeNow()
        {
            byte[] AnzTriangles = new byte[2048];
            byte[] Normalenvektor1 = new byte[2048];
            byte[] Punkt1x = new byte[2048];
            byte[] Punkt1y = new byte[2048];
            byte[] Punkt1z = new byte[2048];
            byte[] Punkt2x = new byte[2048];
            byte[] Punkt2y = new byte[2048];
            byte[] Punkt2z = new byte[2048];
            byte[] Punkt3x = new byte[2048];
            byte[] Punkt3y = new byte[2048];
            byte[] Punkt3z = new byte[2048];
            byte[] Punkt4 = new byte[2048];
            byte[] Punkt5 = new byte[2048];
            byte[] Header = new byte[2048];
            //Das STL wird in einem Ordner mit den Eingabedateien gespeichert
            string strTarget = textBox10.Text + textBox9.Text;
            //Zuerst mal testen, ob das File besteht, dann löschen
            FileInfo fi = new FileInfo(strTarget);
            // Any existing target is removed before writing, which is why the callers first drop
            // slots that point at the target.
            if (fi.Exists)
            {
                fi.Delete();
            }
            //start writing
            FileStream fsw = new FileStream(strTarget, System.IO.FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fsw);
            //Files einlesen und zusammenfügen
            ArrayList alSources = new ArrayList();
            // Every slot is listed, empty ones included; File.Exists below skips empty or missing
            // paths.
            for (int i = 0; i < SourceFileBox.Length; i++)
            {
                alSources.Add(SourceFileBox[i].Text);
            }
            bool bHeaderComplete = false;
            int iTriangleCountKomplett = 0;
            foreach (string str in alSources)
            {
                if (File.Exists(str))
                {
                    FileStream br;
                    BinaryReader binr;
                    br = new FileStream(str, System.IO.FileMode.Open);
                    binr = new BinaryReader(br);

                    Header = binr.ReadBytes(80);
                    // Only the first readable source supplies header bytes; later headers are read
                    // only to move past them.
                    if (!bHeaderComplete)
                    {
                        WriteHeader(bw, Header);
                    }
                    bHeaderComplete = true;

                    //trianglecount 32 stellen
                    AnzTriangles = binr.ReadBytes(4);
                    // Adds the 4-byte count to the running total; BitConverter uses machine byte
                    // order, which matches STL's little-endian count on little-endian machines.
                    // For example, sources of 100 and 250 triangles give 350.
                    iTriangleCountKomplett = iTriangleCountKomplett + (BitConverter.ToInt32(AnzTriangles, 0));
                    // Each triangle record is copied unchanged as 50 bytes: a 12-byte normal, nine
                    // 4-byte vertex coordinates and a 2-byte attribute field.
                    for (int i2 = 0; i2 <= (BitConverter.ToInt32(AnzTriangles, 0)); i2++)
                    {
                        Normalenvektor1 = binr.ReadBytes(12);
                        Punkt1x = binr.ReadBytes(4);
                        Punkt1y = binr.ReadBytes(4);
                        Punkt1z = binr.ReadBytes(4);
                        Punkt2x = binr.ReadBytes(4);
                        Punkt2y = binr.ReadBytes(4);
                        Punkt2z = binr.ReadBytes(4);
                        Punkt3x = binr.ReadBytes(4);
                        Punkt3y = binr.ReadBytes(4);
                        Punkt3z = binr.ReadBytes(4);
                        Punkt4 = binr.ReadBytes(1);
                        Punkt5 = binr.ReadBytes(1);
                        //hier wird nochmal gewritet
                        bw.Write(Normalenvektor1);
                        bw.Write(Punkt1x);
                        bw.Write(Punkt1y);
                        bw.Write(Punkt1z);
                        bw.Write(Punkt2x);
                        bw.Write(Punkt2y);
                        bw.Write(Punkt2z);
                        bw.Write(Punkt3x);
                        bw.Write(Punkt3y);
                        bw.Write(Punkt3z);
                        bw.Write(Punkt4);
                        bw.Write(Punkt5);
                    }
                    br.Close();
                }
            }

            //write complete dateiengröße
            bw.Seek(80, SeekOrigin.Begin);
            // Overwrites the zero placeholder that WriteHeader left at offset 80 with the summed
            // count.
            bw.Write(iTriangleCountKomplett);
            fsw.Close();
            bw.Close();
            //Wir warten kurz bis sicher das File geschloisen ist
            System.Threading.Thread.Sleep(1000);

            // The output path is published through both the static KompletteSTL and
            // Program.MergerKompletteSTL, then the application is flagged to exit and the form
            // closes.
            KompletteSTL = strTarget;
            Program.MergerKompletteSTL = strTarget;
            MainFormManager.ToExitApplication = true;
            //Merger beenden
            this.Close();
        }

        /// <summary>
        /// speichert den (einzigen) Eintrag der einzigen Box, der unten im Formular steht
        /// </summary>
        public string KompletteSTL
        {
            // Backed by a static field, so the value is shared by all instances and can still be
            // read after the form has closed.
            set
            {
                strKompletteSTL = value;
            }
            get
            {
                return strKompletteSTL;
            }
        }

        //OnFormClosing http://support.microsoft.com/kb/301382/de
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void btnDelete1_Click(object sender, EventArgs e)
        {
            ResetSourceFile(0);
        }

        private void btnDelete2_Click(object sender, EventArgs e)
        {
            ResetSourceFile(1);
        }

        private void btnDelete3_Click(object sender, EventArgs e)
        {
            ResetSourceFile(2);
        }

        private void btnDelete4_Click(object sender, EventArgs e)
        {
            ResetSourceFile(3);
        }

        private void btnDelete5_Click(object sender, EventArgs e)
        {
            ResetSourceFile(4);
        }

        private void btnDelete6_Click(object sender, EventArgs e)
        {
            ResetSourceFile(5);
        }

        private void btnDelete7_Click(object sender, EventArgs e)
        {
            ResetSourceFile(6);
        }

        private void btnDelete8_Click(object sender, EventArgs e)
        {
            ResetSourceFile(7);
        }

        /// <summary>
        /// Emptying the box and its marker removes the slot from the merge count. MergeNow skips it
        /// too, because File.Exists is false for an empty path.
        /// </summary>
        private void ResetSourceFile(int iPos)
        {
            SourceFileBox[iPos].Text = "";
            AnzEingabeDateien[iPos] = 0;
        }

        /// <summary>
        /// Copies the checkbox into the static flag that SetSourceFile(int) reads, so a change
        /// affects only files chosen afterwards.
        /// </summary>
        private void VisCAM_Viewer_CheckedChanged(object sender, EventArgs e)
        {
            if (VisCAM_Viewer.Checked)
                bWithViscam = true;
            else
            {
                bWithViscam = false;
            }
        }
    }
}
