using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace com.TORDATRA.CyroLio
{
    static class Program
    {
        public static Configuration ProgramConfig = new Configuration();
        public static Defines.CustomerGroup CustomerGroup = Defines.CustomerGroup.General;
        public static DentalContainer DentContainer;
        /// <summary>
        /// The merged file of the latest STLMerger, "" when it was cancelled.
        /// </summary>
        public static string MergerKompletteSTL = "";

        /// <summary>
        /// CyroLio.exe [job file]: without a job the free merge window; with one, the job is read as
        /// the configured FileOpenType says, the abutment kits of its teeth are chosen, each model
        /// that needs it is merged, and the models are listed for the order form.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            new Configuration().ReadConfiguration();
            DentContainer = new DentalContainer();

            if (args.Length == 0)
            {
                RunMerger("DUMMY");
                return;
            }

            string strJobFile = Path.GetFullPath(args[0]);
            switch (ProgramConfig.FileOpenType)
            {
                case FileOpenType.ThreeOX:
                    if (!DentContainer.GetJobData3Shape(strJobFile, Path.GetDirectoryName(strJobFile)))
                        return;
                    break;
                case FileOpenType.ConstructionInfo:
                    if (!DentContainer.GetJobDataExocad(strJobFile, Path.GetDirectoryName(strJobFile)))
                        return;
                    break;
                default:
                    DentContainer.GetJobData(strJobFile, DentContainer.Get3ShapeConf());
                    DentContainer.SortSTLFiles(strJobFile);
                    break;
            }

            // The abutment kit a tooth names is looked up in the catalogue and shown for
            // confirmation; kits by model and tooth position.
            Dictionary<string, Defines.SelectedTORDATRAAbutmentKit> kits = new Dictionary<string, Defines.SelectedTORDATRAAbutmentKit>();
            for (int i = 0; i < DentContainer.ModelElements.Count; i++)
            {
                ModelElement model = (ModelElement)DentContainer.ModelElements[i];
                for (int j = 0; j < model.ToothElements.Count; j++)
                {
                    ToothElement tooth = (ToothElement)model.ToothElements[j];
                    if (string.IsNullOrEmpty(tooth.AbutmentKitID))
                        continue;
                    string strType;
                    SelectAbutment lookup = new SelectAbutment(tooth.AbutmentKitID, model.MaterialID, tooth.ToothNumber, out strType);
                    Defines.SelectedTORDATRAAbutmentKit kit = lookup.newKit;
                    lookup.Dispose();
                    if (strType == "")
                        continue;
                    using (SelectAbutment dialog = new SelectAbutment(true, strType))
                    {
                        dialog.Text = tooth.ToothNumber;
                        dialog.newKit = kit;
                        if (dialog.ShowDialog() == DialogResult.OK)
                            kit = dialog.newKit;
                    }
                    kits[i + "/" + j] = kit;
                }
            }

            // By index: a new master STL replaces the element in the list.
            for (int i = 0; i < DentContainer.ModelElements.Count; i++)
            {
                string strModelElementID = ((ModelElement)DentContainer.ModelElements[i]).GetModelID();
                if (!DentContainer.NeedToMerge(strModelElementID))
                    continue;
                if (!RunMerger(strModelElementID))
                    return;
                DentContainer.ModifyMasterSTL(strModelElementID, MergerKompletteSTL);
            }

            for (int i = 0; i < DentContainer.ModelElements.Count; i++)
            {
                ModelElement model = (ModelElement)DentContainer.ModelElements[i];
                Func<int, string> kitText = j =>
                {
                    Defines.SelectedTORDATRAAbutmentKit kit;
                    if (!kits.TryGetValue(i + "/" + j, out kit))
                        return "";
                    return string.Format("[{0}, {1}, {2}, {3}]", kit.SystemName, kit.Durchmesser, kit.MaterialID, kit.Farbe);
                };
                Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", model.GetModelID(), model.MaterialID, model.NameMasterSTL, model.NameSubSTL.Length,
                    string.Join(" ", model.ToothElements.Cast<ToothElement>().Select((t, j) => t.ToothNumber + ":" + t.ToothElementTypeID + kitText(j))));
            }
        }

        /// <summary>
        /// Opens the merge window for a model (or "DUMMY"); a merge that its rule names runs at once
        /// without a window. False when the window was cancelled.
        /// </summary>
        static bool RunMerger(string strModelElementID)
        {
            MainFormManager.ToExitApplication = false;
            STLMerger merger = new STLMerger(new[] { strModelElementID });
            if (!MainFormManager.ToExitApplication)
                Application.Run(merger);
            return MergerKompletteSTL != "";
        }

        /// <summary>
        /// Appends the time, message and stack trace to CyroLio.log in the configuration folder.
        /// </summary>
        public static void ExceptionLogging(Exception ex)
        {
            try
            {
                Directory.CreateDirectory(Configuration.ConfigPath);
                File.AppendAllText(Configuration.ConfigPath + @"\CyroLio.log",
                    string.Format("{0} {1}\r\n{2}\r\n", DateTime.Now, ex.Message, ex.StackTrace));
            }
            catch (Exception)
            {
                // nothing more can be done when the log cannot be written
            }
        }

        /// <summary>
        /// Shows the STL file in the VisCAM viewer, whose path the app's config file names
        /// (appSettings VisCAMViewer).
        /// </summary>
        public static void StarteVisCAMViewer(string strSTLFile)
        {
            try
            {
                Process.Start(ConfigurationManager.AppSettings["VisCAMViewer"], "\"" + strSTLFile + "\"");
            }
            catch (Exception ex)
            {
                ExceptionLogging(ex);
            }
        }
    }
}
