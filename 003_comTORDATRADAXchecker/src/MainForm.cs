/*
 * Polls a folder once a second through a UI-thread timer and shows one of two localized message
 * pairs. If any file matches the pattern, the background also alternates red and white. The UI
 * language comes from a Configuration.xml under common application data, is written back to the
 * FileTransfer folder, and can be switched with a key press. Double-clicking the form or the list
 * toggles a list of the matching files. The timer closes that list automatically through the
 * shared iCountTicks counter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace com.TORDATRA.DAXchecker
{
    public class MainForm : Form
    {

        /// <summary>
        /// The folder to watch and its wildcard pattern. ListFiles concatenates them directly when
        /// nothing matches, so the folder needs its own trailing separator for that entry to read
        /// as a path.
        /// </summary>
        private string sDirectory;
        private string sFilePattern;
        private string sTextOK1;
        private string sTextOK2;
        private string sTextNOK1;
        private string sTextNOK2;
        /// <summary>
        /// Zero means the file list is not on a countdown. ListFiles sets it to 1, and each tick
        /// then increments it.
        /// </summary>
        private Int32 iCountTicks;

        private IContainer components;
        private System.Windows.Forms.Timer myTimer;

        private Label label1;
        private Label label2;
        private ListBox listBox1;

        /// <summary>
        /// Tried first. The constructor falls back to the FileGenerator folder if no
        /// Configuration.xml is found here.
        /// </summary>
        private string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    @"\TORDATRA-Medical\FileTransfer";


        /// <summary>
        /// Takes an optional folder and pattern from the command line. Controls must exist before
        /// the texts and timer below are set, so InitializeComponent runs first.
        /// </summary>
        public MainForm(string[] args)
        {
            // Get the DAX-Folder Info
            if (args == null || args.Length == 0)
            {
                sDirectory = @"C:\Filetransfer-to-TORDATRA-Server\";
                sFilePattern = "*.*";
            }
            else
            {
                sDirectory = args[0];
                sFilePattern = args.Length > 1 ? args[1] : "*.*";
            }

            InitializeComponent();

            // Get the configured language
            string Language = "de-DE";
            // If neither folder holds the file, Language stays "de-DE".
            if (!File.Exists(ConfigPath + @"\Configuration.xml"))
                ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    @"\TORDATRA-Medical\FileGenerator";

            if (File.Exists(ConfigPath + @"\Configuration.xml"))
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xDoc.XmlResolver = null;
                xDoc.Load(ConfigPath + @"\Configuration.xml");

                System.Xml.XmlNode xLanguage = xDoc.SelectSingleNode("Configuration/General/Language");
                if (xLanguage != null)
                {
                    Language = xLanguage.InnerText;
                }
            }
            // Always writes to the FileTransfer folder, so a language read from the FileGenerator
            // fallback is found in the first location on the next start.
            SaveLanguage(Language);

            // Set the user interface language
            CultureInfo ci  = new CultureInfo(Language);
            // Only the title and the four message strings are reloaded here; controls set up by
            // ApplyResources kept the culture that was current before this line.
            Thread.CurrentThread.CurrentUICulture = ci;
            ResourceManager rm = new ResourceManager("com.TORDATRA.DAXchecker.MainForm", Assembly.GetExecutingAssembly());
            this.Text = rm.GetString("Title", CultureInfo.CurrentUICulture);

            // get the Texts to show in local language
            sTextOK1 = rm.GetString("OK_1", CultureInfo.CurrentUICulture);
            sTextOK2 = rm.GetString("OK_2", CultureInfo.CurrentUICulture);
            sTextNOK1 = rm.GetString("NOK_1", CultureInfo.CurrentUICulture);
            sTextNOK2 = rm.GetString("NOK_2", CultureInfo.CurrentUICulture);

            // initialize status variables
            iCountTicks = 0;
            // A Windows Forms timer ticks on the UI thread, so the handler can change controls
            // directly.
            myTimer.Interval = 1000;
            myTimer.Start();

        }

        /// <summary>
        /// Each second it advances the list countdown, then chooses the OK or NOK texts from a
        /// fresh directory scan.
        /// </summary>
        private void myTimer_Tick(object sender, EventArgs e)
        {
            // Check if file exists and set status

            string[] fileList = {""};

            if (iCountTicks > 0)
            {
                iCountTicks = iCountTicks + 1;
            }

            // After ListFiles sets the counter to 1, ticks raise it to 2 through 6. At 6 ListFiles
            // sees the list visible and hides it, so the list stays for about five seconds.
            if (iCountTicks > 5)
            {
                ListFiles(sender, e);
            }

            // A missing folder leaves the one-empty-string array, which the next test treats as no
            // files.
            if (Directory.Exists(sDirectory))
            {
                fileList = Directory.GetFiles(sDirectory, sFilePattern);
            }

                if (fileList.Length > 0 && fileList[0] != "")
                {
                    label1.Text = sTextNOK1;
                    label2.Text = sTextNOK2;

                    // Toggling on every tick makes the form flash at one-second intervals while
                    // files remain. Any colour other than white goes to red.
                    if (this.BackColor == Color.White)
                        this.BackColor = Color.Red;
                    else
                        this.BackColor = Color.White;
                }
                else
                {
                    label1.Text = sTextOK1;
                    label2.Text = sTextOK2;
                    this.BackColor = Color.White;
                }
        }

       /// <summary>
       /// Acts as a toggle. A second call while the list is shown hides it, even before the
       /// countdown ends.
       /// </summary>
       private void ListFiles(object sender, EventArgs e)
       {
            // Hide ListBox if ListBox is displayed
            if(listBox1.Visible == true)
            {
                listBox1.Visible = false;
                listBox1.Items.Clear();
                // Resetting to 0 stops the tick handler from incrementing and calling this method
                // again.
                iCountTicks = 0;
                return;
            }

            // start counter to hide the ListBox again automatically
            iCountTicks = 1;

            string[] fileList = { "" };
            // Display files in ListBox for 5 Ticks
            listBox1.Visible = true;
            listBox1.Items.Clear();

            if (Directory.Exists(sDirectory))
            {
                fileList = Directory.GetFiles(sDirectory, sFilePattern);
            }

            // With no matches, or no folder, the list shows the folder and pattern instead of file
            // names.
            if (fileList.Length == 0 || fileList[0] == "")
            {
                listBox1.Items.Add(sDirectory + sFilePattern);
            }
            else
            {
                listBox1.Items.AddRange(fileList);
            }
        }

       private void listBox1_DoubleClick(object sender, EventArgs e)
       {
           ListFiles(sender, e);
       }

       /// <summary>
       /// Replaces Configuration.xml with a new document containing only
       /// Configuration/General/Language. Any other content the file held is not kept.
       /// </summary>
       private void SaveLanguage(string Language)
       {          
           //create an XML document
           System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

           // Declaration
           System.Xml.XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
           doc.AppendChild(docNode);

           // Root
           System.Xml.XmlNode cfgNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Configuration", null);
           doc.AppendChild(cfgNode);

               // sub
               System.Xml.XmlNode genNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "General", null);
               cfgNode.AppendChild(genNode);
                    System.Xml.XmlNode langNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Language", null);
                    langNode.InnerText = Language;
                    genNode.AppendChild(langNode);

           // Save to the FileTransfer folder
           string ConfigFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
            @"\TORDATRA-Medical\FileTransfer";
           if (Directory.Exists(ConfigFolder) == false)
           {
               Directory.CreateDirectory(ConfigFolder);
           }

           string ConfigFilePath = ConfigFolder + @"\Configuration.xml";
           if (File.Exists(ConfigFilePath) == true)
           {
               File.Delete(ConfigFilePath);
           }
           // The delete runs first, so Save always writes a new file.
           doc.Save(ConfigFilePath);
       }

       /// <summary>
       /// KeyDown on the form maps D, E, S, I, F and R to a culture name and saves it.
       /// </summary>
       private void ChangeLanguage(object sender, KeyEventArgs e)
       {
           string Language;

           switch (e.KeyCode)
           {
               case Keys.D :
                   Language = "de-DE";
                   break;
               case Keys.E :
                   Language = "en-GB";
                   break;
               case Keys.S :
                   Language = "es-ES";
                   break;
               case Keys.I :
                   Language = "it-IT";
                   break;
               case Keys.F :
                   Language = "fr-FR";
                   break;
               case Keys.R:
                   Language = "ru-RU";
                   break;
               default :
                   // Other keys leave the language and configuration unchanged.
                   return;         
           }

           SaveLanguage(Language);

            // Update the user interface for new language
           CultureInfo ci = new CultureInfo(Language);

            // The labels pick up the new strings on the next tick, because only the cached texts
            // are updated here.
            Thread.CurrentThread.CurrentUICulture = ci;
            ResourceManager rm = new ResourceManager("com.TORDATRA.DAXchecker.MainForm", Assembly.GetExecutingAssembly());
			this.Text = rm.GetString("Title", CultureInfo.CurrentUICulture);

            // get the Texts to show in local language
            sTextOK1 = rm.GetString("OK_1", CultureInfo.CurrentUICulture);
			sTextOK2 = rm.GetString("OK_2", CultureInfo.CurrentUICulture);
			sTextNOK1 = rm.GetString("NOK_1", CultureInfo.CurrentUICulture);
			sTextNOK2 = rm.GetString("NOK_2", CultureInfo.CurrentUICulture);
       }

        #region Vom Windows-Formular-Designer generierter Code

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes the timer created with it in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.myTimer = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// myTimer
			// 
			this.myTimer.Tick += new System.EventHandler(this.myTimer_Tick);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.MaximumSize = new System.Drawing.Size(546, 38);
			this.label1.MinimumSize = new System.Drawing.Size(546, 38);
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.MaximumSize = new System.Drawing.Size(546, 38);
			this.label2.MinimumSize = new System.Drawing.Size(546, 38);
			this.label2.Name = "label2";
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			resources.ApplyResources(this.listBox1, "listBox1");
			this.listBox1.Name = "listBox1";
			this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.DoubleClick += new System.EventHandler(this.ListFiles);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChangeLanguage);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        #endregion

        #endregion
    }
}
