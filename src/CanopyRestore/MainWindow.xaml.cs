/*
 * Browses the per-user backup folders listed in the loaded CanopyData settings and restores a file
 * or a whole folder as it stood on a chosen day. lbxBkpFldrs_Fill fills the list box and lstFldrs
 * together, so an item's index in one is its index in the other; double-click, Up and Restore all
 * rely on that pairing. Each backup copy carries a 13-character date trail as its extension, and a
 * top-level backup folder holds a drive letter in brackets, which btnRestore_Click turns back into
 * a real path. RestoreFolder walks a backup tree recursively and copies the newest dated version
 * of each file up to the chosen day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Diagnostics;
using System.IO;
using System.Windows.Controls.Primitives;

namespace CanopyRestore
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder holding the settings file: a fixed folder when a debugger is attached, otherwise
        /// the user's roaming ApplicationData folder.
        /// </summary>
        string pathSettings;
        const string fileSettings = "Canopy";
        /// <summary>
        /// Loaded only when the settings file already exists; otherwise its lstCanopys stays as
        /// CanopyData creates it, and the list starts empty.
        /// </summary>
        CanopyData cnpy;
        /// <summary>
        /// Kept parallel to lbxBkpFldrs.Items: every add and clear touches both, so entry i
        /// describes list box item i.
        /// </summary>
        List<RestoreFrom> lstFldrs;
        /// <summary>
        /// Root of the folder most recently shown; Up and folder restore build their paths from it.
        /// </summary>
        string rootFldr;

        public MainWindow()
        {
            InitializeComponent();

            if (Debugger.IsAttached)
                pathSettings = @"D:\[Azotus-Settings]";
            else
                pathSettings = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            cnpy = new CanopyData();
            if (File.Exists(cnpy.VerifyFileName(fileSettings, pathSettings, true)))
                cnpy.Load(fileSettings, pathSettings);

            lstFldrs = new List<RestoreFrom>();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitFldrList();
            // Only the new-copy option is acted on by btnRestore_Click, so the other two choices
            // are hidden.
            optOverwrite.Visibility = Visibility.Hidden;
            optRenameOrig.Visibility = Visibility.Hidden;
        }



        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// One list box entry: RootFldr is the backup root, PathFldr the path below it starting
        /// with a backslash (joined by plain concatenation), FileName is empty for folders.
        /// </summary>
        class RestoreFrom
        {
            private string rootFldr;
            public string RootFldr
            {
                get { return rootFldr; }
                set { rootFldr = value; }
            }

            private string pathFldr;
            public string PathFldr
            {
                get { return pathFldr; }
                set { pathFldr = value; }
            }

            private string fileName;
            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }

            public bool IsFile
            {
                get
                {
                    return !String.IsNullOrEmpty(this.FileName);
                }
            }

            /// <summary>
            /// Maps each 13-character date trail to the backup file name carrying it; being sorted
            /// ascending lets btnRestore_Click keep the last qualifying version.
            /// </summary>
            private SortedList<string, string> choices;
            public SortedList<string, string> Choices
            {
                get { return choices; }
                set { choices = value; }
            }

            public RestoreFrom(string root, string path, string filename = "")
            {
                this.rootFldr = root;
                this.pathFldr = path;
                this.fileName = filename;
                this.Choices = new SortedList<string, string>();
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            InitFldrList();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // An empty label means the top level is already shown.
            if (lblPath.Content.ToString() == "")
                return;
            // For a label of \[C]\Docs the parent is \[C]; for \[C] it is \, which trims to "" and
            // shows the root again.
            var scanFldr = new RestoreFrom(rootFldr, System.IO.Path.GetDirectoryName(lblPath.Content.ToString()).TrimEnd('\\'));
            lbxBkpFldrs_Fill(scanFldr);

        }

        private void lbxBkpFldrs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cIndex = lbxBkpFldrs.SelectedIndex;
            if (cIndex >= 0)
            {
                // A file entry's PathFldr names a file, so Directory.Exists fails in the fill and
                // a double-click on a file changes nothing.
                var scanFldr = new RestoreFrom(lstFldrs[cIndex].RootFldr, lstFldrs[cIndex].PathFldr);

                lbxBkpFldrs_Fill(scanFldr);
            }
        }

        private void InitFldrList()
        {
            lstFldrs.Clear();
            lbxBkpFldrs.Items.Clear();
            foreach (var cCan in cnpy.lstCanopys)
            {
                // Passing addToList appends each root's contents instead of clearing, so entries
                // from all configured roots appear together at the top level.
                var scanFldr = new RestoreFrom(Path.Combine(cCan.FldrPath, Environment.UserName), "");
                lbxBkpFldrs_Fill(scanFldr, true);
            }

        }

        private void lbxBkpFldrs_Fill(RestoreFrom scanFldr, bool addToList = false)
        {
            // PathFldr is appended directly, so it must be empty or begin with a backslash.
            var dir = scanFldr.RootFldr + scanFldr.PathFldr;
            if (Directory.Exists(dir))
            {
                lblPath.Content = scanFldr.PathFldr;
                rootFldr = scanFldr.RootFldr;
                if (!addToList)
                {
                    lstFldrs.Clear();
                    lbxBkpFldrs.Items.Clear();
                }

                // Populate with all folders available
                foreach (string d in Directory.EnumerateDirectories(dir))
                {
                    var scnFldr = new RestoreFrom(scanFldr.RootFldr, d.Substring(scanFldr.RootFldr.Length));
                    lstFldrs.Add(scnFldr);
                    // Strips the current label, so a child folder shows as \Name; the leading
                    // backslash is how btnRestore_Click tells folders from files.
                    var cPath = scnFldr.PathFldr.Substring(lblPath.Content.ToString().Length);
                    lbxBkpFldrs.Items.Add(cPath);
                }

                // Populate with all files available
                foreach (string f in Directory.EnumerateFiles(dir))
                {
                    // Every file here must have an extension of at least 13 characters after the
                    // dot, or the Substring below throws.
                    var file = Path.GetFileName(f);                     // with extension and date trail
                    var path = Path.GetFullPath(f);                     // with file name
                    var fn = Path.GetFileNameWithoutExtension(file);

                    // Drops a short bracketed prefix: in [12]-notes, "]-" sits at index 3, so the
                    // name becomes notes.
                    var i = fn.IndexOf("]-");
                    if (fn.Substring(0, 1) == "[" && i >= 0 && i <= 4)
                        fn = fn.Substring(i + 2);

                    // Versions of the same name are merged into one entry, so a file appears once
                    // however many dated copies exist; an identical date trail is not added twice.
                    var srch = lstFldrs.Where(x => x.FileName == fn).FirstOrDefault();
                    var fdate = Path.GetExtension(file).Substring(1,13);
                    if (srch == null)
                    {
                        var scnFldr = new RestoreFrom(scanFldr.RootFldr, path.Substring(scanFldr.RootFldr.Length), fn);
                        scnFldr.Choices.Add(fdate, file);

                        lstFldrs.Add(scnFldr);
                        lbxBkpFldrs.Items.Add(fn);
                    }
                    else
                    {
                        if (!srch.Choices.ContainsKey(fdate))
                            srch.Choices.Add(fdate, file);
                    }
                }
            }
        }

        Dictionary<string, CanopyData.BackupFldr> lbxBkpFldrs_Fill(CanopyData.BackupFldr chkFldr)
        {
            var lstFldrs = new Dictionary<string, CanopyData.BackupFldr>();
            return lstFldrs;
        }

        Dictionary<string, CanopyData.BackupFldr> lbxBkpFldrs_Fill(Dictionary<string, CanopyData.BackupFldr> lstFldrs)
        {
            return new Dictionary<string, CanopyData.BackupFldr>();
        }


        void lbxBkpFldrs_ItemAdd(CanopyData.BackupFldr fldrDtls)
        {

        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            var isFile = false;
            var cIndex = lbxBkpFldrs.SelectedIndex;
            var p = lblPath.Content.ToString();
            // "\\[" is a backslash followed by [, so a label of \[C]\Docs becomes [C]\Docs.
            p = p.Substring(p.IndexOf("\\[") + 1);
            String cFile;
            if (cIndex >= 0)
            {
                cFile = lbxBkpFldrs.SelectedItem.ToString();
                // Folder items were displayed with a leading backslash; anything else is a file.
                isFile = (@"\" != cFile.Substring(0, 1));
                if (cFile.Substring(0, 1) == @"\")
                {
                    cFile = lstFldrs[cIndex].PathFldr;
                    p = cFile.Substring(cFile.IndexOf("\\[") + 1);
                }

            }
            else
            {
                cFile = lblPath.Content.ToString();
            }
            // Only paths under a bracketed drive folder can be mapped back to a real location.
            if (!p.StartsWith("["))
                return;
            // [C]\Docs becomes C:\Docs; [C] alone becomes C:, which the next step turns into C:\.
            p = String.Format("{0}:{1}", p.Substring(1, 1), p.Substring(3));
            if (p.Length == 2)
                p = p + @"\";

            var restoreTo = dtpRestoreToWhen.SelectedDate ?? DateTime.Today;
            var restDate = restoreTo.ToString("yyyyMMdd");

            var orgFileDate = "";
            if (isFile && cIndex >= 0)
            {
                foreach (var file in lstFldrs[cIndex].Choices)
                {
                    // Appending -9999 makes every trail dated on the chosen day compare lower, so
                    // the loop keeps the latest version taken on or before that day.
                    if (file.Key.CompareTo(restDate + "-9999") < 0)
                      orgFileDate = file.Value;
                }
            }
            else
            {
                orgFileDate = "";
            }

            // Restore single file
            if (isFile && optNewFile.IsChecked == true)
            {
                if (orgFileDate == "")
                    return;
                // The restored copy goes beside the original, named like
                // name-[Restored-to-yyyyMMdd].ext, so the live file is not replaced.
                var newFile = String.Format("{0}-[Restored-to-{1}]{2}",
                    Path.GetFileNameWithoutExtension(cFile), restDate, Path.GetExtension(cFile));
                            var pathNewFile = Path.Combine(p, newFile);
                            // The entry's PathFldr is a file path, so its directory is where every
                            // dated copy of that file sits.
                            var bkpFile = Path.Combine(Path.GetDirectoryName(lstFldrs[cIndex].RootFldr + lstFldrs[cIndex].PathFldr), orgFileDate);

                            // File.Copy without an overwrite flag throws if the restored name
                            // already exists.
                            File.Copy(bkpFile, pathNewFile);
                            return;
            }


            else if (optNewFile.IsChecked == true)
            {
                // With no selection cFile is the label, so the whole shown folder is restored.
                var bkpFldr = String.Format("{0}{1}", rootFldr, cFile);
                // The result is a sibling folder next to the original path with the restore marker
                // appended.
                var newFldr = String.Format("{0}-[Restored-to-{1}]{2}",
                    p, restDate, Path.GetExtension(cFile));
                RestoreFolder(bkpFldr, newFldr, restDate);
            }
        }

        int RestoreFolder(string from, string dest, string toDate)
        {
            var ret = 0;
            // Adding -9999 turns a bare day into an upper bound that the same day's trails fall
            // below.
            if (toDate.IndexOf("-") < 0)
                toDate = toDate + "-9999";

            foreach (string subDir in Directory.EnumerateDirectories(from))
            {
                // Mirrors each subfolder's relative path under dest before recursing.
                var subDest = String.Format("{0}{1}", dest, subDir.Substring(from.Length));
                RestoreFolder(subDir, subDest, toDate);
            }

            var l = new SortedList<string, string>();
            var c = new SortedList<string, string>();
            foreach (string f in Directory.EnumerateFiles(from))
            {
                var dt = Path.GetExtension(f).Substring(1, 13);

                // toDate is longer than the 8-character day it is compared with, so a file dated
                // on the chosen day still counts as earlier.
                if (String.Compare(toDate, dt.Substring(0, 8)) > 0)
                {
                    var n = Path.GetFileNameWithoutExtension(f);
                    if (n.Substring(0, 1) == "[" && n.IndexOf("]-") >= 0 && n.IndexOf("]-") < 5)
                        n = n.Substring(n.IndexOf("]-") + 2);

                    // l and c are keyed by the stripped name; a later or equal date trail replaces
                    // the kept path, leaving the newest version.
                    if (l.ContainsKey(n))
                    {
                        if (dt.CompareTo(c[n]) >= 0)
                        {
                            c[n] = dt;
                            l[n] = f;
                        }
                    }
                    else
                    {
                        c.Add(n, dt);
                        l.Add(n, f);
                    }
                }
            }

            // Creates dest even when no file qualified; CreateDirectory also makes any missing
            // parent folders.
            Directory.CreateDirectory(dest);

            foreach (KeyValuePair<string, string> file in l)
            {
                // Copies under the stripped name, dropping the date trail and any bracketed
                // prefix.
                File.Copy(file.Value, Path.Combine(dest, file.Key));
            }

            return ret;
        }



    }
}
