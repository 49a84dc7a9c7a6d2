/*
 * Holds a backup profile: default retention settings, the source folders to back up, and the
 * canopy folders that receive the copies, all filled from a JSON file by Load. Each BackupFldr and
 * CanopyFolder builds its own WPF row of controls, and the row's event handlers write straight
 * back into that object's properties, so the lists follow what the user edits. Period and
 * retention settings are stored as short codes such as "D7" or "M12" and mapped to and from the
 * TimePeriod and ExpiryPeriod enums through two static dictionaries. BuildDestName turns a source
 * file path and its folder's settings into a destination path rooted at LocnCanopy.
 * TimePeriodStartsAt turns a period code into a cut-off time.
 */
using Azotus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace CanopyRestore
{
    public class CanopyData : Profile
    {
        /// <summary>
        /// Profile-wide defaults, exposed only through read-only properties; of these, Load
        /// overwrites only the generation count and the keep-in period.
        /// </summary>
        private int dfltKeepGenerations = 3;
        private string dfltKeepInPeriod = "";
        private bool dfltExpKeepLast = true;
        private string dfltExpKeepFor = "M12";
        private CanopyFolder dtlsCnpyFldr; //To load from file and save to list of canopies
        private bool _ShowAllMsgs;

        public int DfltKeepGenerations { get { return dfltKeepGenerations; } }
        public string DfltKeepInPeriod { get { return dfltKeepInPeriod; } }
        public bool DfltExpKeepLast { get { return dfltExpKeepLast; } }
        public string DfltExpKeepFor { get { return dfltExpKeepFor; } }
        /// <summary>
        /// Load converts the stored value to local time; it stays DateTime.MinValue when the JSON
        /// has no lastRun key.
        /// </summary>
        public DateTime lastRun = DateTime.MinValue;
        /// <summary>
        /// Load appends to these lists without clearing them, so loading twice adds the backup
        /// folders again. Canopies are rejected by path if already present.
        /// </summary>
        public List<CanopyFolder> lstCanopys = new List<CanopyFolder>();
        public List<BackupFldr> lstBkpFldrs = new List<BackupFldr>();

        private bool _CentralOffLine = true;
        /// <summary>
        /// Root of every destination path built by BuildDestName. Load sets it to the first listed
        /// canopy folder that exists, but only while it is still empty.
        /// </summary>
        private string _LocnCanopy = "";
        private bool _StandAloneMode = true;

        public bool CentralOffLine { get => _CentralOffLine; set => _CentralOffLine = value; }
        public string LocnCanopy { get => _LocnCanopy; set => _LocnCanopy = value; }
        public bool StandAloneMode { get => _StandAloneMode; set => _StandAloneMode = value; }
        public bool ShowAllMessages { get => _ShowAllMsgs; set => _ShowAllMsgs = value; }

        public CanopyData() { }

        #region Time frames
        /// <summary>
        /// Choice list for the keep-in period of a backup folder; each member maps to a code
        /// through TimeFrames.
        /// </summary>
        public enum TimePeriod
        {
            All,
            Day,
            Week,
            Fortnight,
            Month,
            Quarter,
            HalfYear,
            Year
        }
        /// <summary>
        /// Choice list for how long a backup copy is retained; each member maps to a code through
        /// ExpiryTimes.
        /// </summary>
        public enum ExpiryPeriod
        {
            All,
            Week2,
            Month,
            Quarter,
            HalfYear,
            Year,
            Years_x2,
            Years_x3,
            Years_x5,
            Years_x7,
            Years_x11
        }
        /// <summary>
        /// Codes are a unit letter ("D" for days, "M" for months) followed by a count, as read by
        /// TimePeriodStartsAt. The empty string stands for All, and BuildDestName treats it as no
        /// period folder. Values are unique, so a code can be mapped back to its enum member.
        /// </summary>
        public static Dictionary<TimePeriod, string> TimeFrames = new Dictionary<TimePeriod, string>()
        {
            { TimePeriod.All,      ""    },
            { TimePeriod.Day,     "D1"   },
            { TimePeriod.Week,    "D7"   },
            { TimePeriod.Fortnight,"D14" },
            { TimePeriod.Month,   "M1"   },
            { TimePeriod.Quarter, "M3"   },
            { TimePeriod.HalfYear,"M6"   },
            { TimePeriod.Year,    "M12"  }
};
        /// <summary>
        /// Same code format as TimeFrames. An empty code means no retention suffix is added to the
        /// destination name.
        /// </summary>
        public static Dictionary<ExpiryPeriod, string> ExpiryTimes = new Dictionary<ExpiryPeriod, string>()
        {
            { ExpiryPeriod.All,     ""     },
            { ExpiryPeriod.Week2,  "D14"  },
            { ExpiryPeriod.Month,   "M1"   },
            { ExpiryPeriod.Quarter, "M3"   },
            { ExpiryPeriod.HalfYear,"M6"   },
            { ExpiryPeriod.Year,    "M12"  },
            { ExpiryPeriod.Years_x2,    "M24"  },
            { ExpiryPeriod.Years_x3,    "M36"  },
            { ExpiryPeriod.Years_x5,    "M60"  },
            { ExpiryPeriod.Years_x7,    "M84"  },
            { ExpiryPeriod.Years_x11,    "M121"  }
        };
        #endregion Time frames

        #region File-naming
        /// <summary>
        /// Appended by BuildDestName after the file name, with the leading dot acting as a
        /// separator; it formats the source file's last write time.
        /// </summary>
        public const string fmtDateTimeStamp = ".yyyyMMdd-HHmm";
        public const string fmtDateStamp = ".yyyyMMdd";
        #endregion File-naming

        /// <summary>
        /// One source folder with its own retention settings, plus the row of controls that edits
        /// them. ForDisplay must run before Resize or any handler, because they use the controls it
        /// creates.
        /// </summary>
        public class BackupFldr
        {
            private bool _Active = true;
            /// <summary>
            /// Per-folder defaults used when a folder is made in code; Load overwrites every one of
            /// these from the JSON entry.
            /// </summary>
            private int _KeepGenerations = 5;
            private string _KeepInPeriod = "";
            private string _Retention = "M12";
            private bool _KeepLast = true;
            
            /// <summary>
            /// Width reserved for the list box's scrollbar when CalcTextBlockWidth sizes the path
            /// text.
            /// </summary>
            const int SCROLLBARWIDTH = 54;
            private StackPanel bkpFldrDetails;
            private CheckBox cbxAlwaysCheck;
            private TextBlock txtLocn;
            private TextBox tbxKeepGens;
            private ComboBox cmbKeepPeriod;
            private ComboBox ddnExpireAfter;
            private CheckBox cbxKeepLast;

            #region Properties
            private bool _DoFullBackup;
            private string _FldrPath;

            public string FldrPath { get => _FldrPath; set => _FldrPath = value; }
            public int KeepGenerations { get => _KeepGenerations; set => _KeepGenerations = value; }
            public string KeepInPeriod { get => _KeepInPeriod; set => _KeepInPeriod = value; }
            public string RetentionPeriod { get => _Retention; set => _Retention = value; }
            public bool KeepLast { get => _KeepLast; set => _KeepLast = value; }
            public bool Active { get => _Active; set => _Active = value; }
            /// <summary>
            /// Set to true whenever the user picks a new keep-in period in the row's combo box;
            /// Load also restores it from the file.
            /// </summary>
            public bool DoFullBackup { get => _DoFullBackup; set => _DoFullBackup = value; }
            /// <summary>
            /// Never set or read inside this class; kept for callers that track the row's position
            /// in a list box.
            /// </summary>
            public int ListBoxIdx { get; set; }

            public void SetKeepInPeriodOLD(TimePeriod TimeFrame) { this.KeepInPeriod = TimeFrames[TimeFrame]; }
            /// <summary>
            /// Reverse lookup of a period code in TimeFrames, using the stored KeepInPeriod unless
            /// another code is passed. First() throws InvalidOperationException when no entry has
            /// that code. For example, "M3" gives Quarter and "" gives All.
            /// </summary>
            public TimePeriod GetTimeFrame(string overrideKeepInPeriod = null) {
                return TimeFrames.Where(z => z.Value == (overrideKeepInPeriod == null ? KeepInPeriod : overrideKeepInPeriod)).First().Key;
            }
            /// <summary>
            /// Reverse lookup in ExpiryTimes on the stored RetentionPeriod or a passed code. For
            /// example, "M12" gives Year, and an unknown code throws.
            /// </summary>
            public ExpiryPeriod GetExpiryPeriod(string overrideExpiryPeriod = null)
            {
                return ExpiryTimes.Where(z => z.Value == (overrideExpiryPeriod == null ? RetentionPeriod : overrideExpiryPeriod)).First().Key;
            }

            #endregion

            #region Methods
            /// <summary>
            /// Builds a fresh horizontal row each time it is called and replaces the stored control
            /// references, so later handlers and Resize act on the latest row. The five setting
            /// controls start enabled only when Active is false, and the Active check box keeps
            /// that rule whenever it is clicked.
            /// </summary>
            public StackPanel ForDisplay(double lbxWidth)
            {
                Thickness tbLeftMarg = new Thickness(4, 0, 0, 0);

                cbxAlwaysCheck = new System.Windows.Controls.CheckBox();
                cbxAlwaysCheck.Name = "cbxAlwaysCheck";
                cbxAlwaysCheck.Width = 15;
                cbxAlwaysCheck.Margin = new Thickness(0,1,0,0);
                cbxAlwaysCheck.IsChecked = Active;
                cbxAlwaysCheck.Click += new System.Windows.RoutedEventHandler(cbxAlwaysCheck_Clicked);

                txtLocn = new System.Windows.Controls.TextBlock();
                txtLocn.Name = "txtLocn";
                txtLocn.Margin = tbLeftMarg;
                txtLocn.Text = this.FldrPath;
                // Double-clicking the path text opens the folder with the shell (see the handler).
                txtLocn.MouseLeftButtonDown += new MouseButtonEventHandler(txtLocn_MouseDoubleClick);

                tbxKeepGens = new System.Windows.Controls.TextBox();
                tbxKeepGens.Name = "tbxKeepGens";
                tbxKeepGens.TextAlignment = TextAlignment.Right;
                tbxKeepGens.Width = 40;
                tbxKeepGens.Margin = tbLeftMarg;
                tbxKeepGens.Text = this.KeepGenerations.ToString();
                tbxKeepGens.IsEnabled = !Active;
                tbxKeepGens.LostFocus += new System.Windows.RoutedEventHandler(tbxKeepGenerations_Changed);

                cmbKeepPeriod = new ComboBox();
                cmbKeepPeriod.Name = "cmbKeepPeriod";
                cmbKeepPeriod.Width = 80;
                cmbKeepPeriod.Margin = tbLeftMarg;
                foreach (string periodName in Enum.GetNames(typeof(TimePeriod)))
                {
                    cmbKeepPeriod.Items.Add(periodName);
                }
                // The combo items are the enum names, so the current code is mapped to its enum
                // member and then to that name to select it.
                cmbKeepPeriod.SelectedItem = GetTimeFrame().ToString();
                cmbKeepPeriod.IsEnabled = !Active;
                cmbKeepPeriod.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ddnCnpyTimePeriod_Changed);

                ddnExpireAfter = new ComboBox();
                ddnExpireAfter.Name = "ddnExpireAfter";
                ddnExpireAfter.Width = 80;
                ddnExpireAfter.Margin = tbLeftMarg;
                foreach (string periodName in Enum.GetNames(typeof(ExpiryPeriod)))
                {
                    ddnExpireAfter.Items.Add(periodName);
                }
                ddnExpireAfter.SelectedItem = GetExpiryPeriod(RetentionPeriod).ToString();
                ddnExpireAfter.IsEnabled = !Active;
                ddnExpireAfter.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ddnExpireAfter_SelectionChanged);

                cbxKeepLast = new System.Windows.Controls.CheckBox();
                cbxKeepLast.Name = "cbxKeepLast";
                cbxKeepLast.Width = 15;
                cbxKeepLast.Margin = new Thickness(5,4,0,0);
                cbxKeepLast.IsChecked = KeepLast;
                cbxKeepLast.IsEnabled = !Active;
                cbxKeepLast.Click += new System.Windows.RoutedEventHandler(cbxKeepLast_Clicked);

                bkpFldrDetails = new StackPanel();
                bkpFldrDetails.Name = "bkpFldrDetails";
                bkpFldrDetails.Orientation = System.Windows.Controls.Orientation.Horizontal;

                bkpFldrDetails.Children.Add(cbxAlwaysCheck);
                bkpFldrDetails.Children.Add(txtLocn);
                bkpFldrDetails.Children.Add(tbxKeepGens);
                bkpFldrDetails.Children.Add(cmbKeepPeriod);
                bkpFldrDetails.Children.Add(ddnExpireAfter);
                bkpFldrDetails.Children.Add(cbxKeepLast);

                // The width can only be computed after all children are added, because
                // CalcTextBlockWidth subtracts the widths of the sibling controls.
                txtLocn.Width = CalcTextBlockWidth(lbxWidth);

                return bkpFldrDetails;
            }

            private void cbxAlwaysCheck_Clicked(object sender, System.Windows.RoutedEventArgs e)
            {

                // Reads the check box state and sets the enabled state of the four setting
                // controls to its opposite, matching the state ForDisplay sets up.
                bool isActive = (bool)((System.Windows.Controls.CheckBox)sender).IsChecked;
                this.Active = isActive;
                tbxKeepGens.IsEnabled = !isActive;
                cmbKeepPeriod.IsEnabled = !isActive;
                ddnExpireAfter.IsEnabled = !isActive;
                cbxKeepLast.IsEnabled = !isActive;
            }

            private void txtLocn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                // Wired to MouseLeftButtonDown, so the click count filters out single clicks and
                // only a double click opens the folder.
                if (e.ClickCount == 2)
                {
                    System.Diagnostics.Process.Start(this.FldrPath);
                }
            }

            private void tbxKeepGenerations_Changed(object sender, System.Windows.RoutedEventArgs e)
            {
                int KeepGenerations = -1;
                // TryParse sets the value to 0 when the text is not a whole number, so the -1
                // start value never reaches the property.
                int.TryParse((((System.Windows.Controls.TextBox)sender).Text),out KeepGenerations);
                this.KeepGenerations = KeepGenerations;
            }

            private void ddnCnpyTimePeriod_Changed(object sender, System.Windows.RoutedEventArgs e)
            {
                string strKeepInPeriod = ((System.Windows.Controls.ComboBox)sender).SelectedItem.ToString();
                // The selected item is an enum name, so it parses back to the member, which then
                // selects the code to store.
                TimePeriod timePeriod = (TimePeriod)Enum.Parse(typeof(TimePeriod), strKeepInPeriod);
                KeepInPeriod = CanopyData.TimeFrames[timePeriod];
                // Changing the keep-in period marks the folder for a full backup.
                DoFullBackup = true;
            }

            private void ddnExpireAfter_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
            {
                string strExpiryPeriod = ((System.Windows.Controls.ComboBox)sender).SelectedItem.ToString();
                ExpiryPeriod expiryTime = (ExpiryPeriod)Enum.Parse(typeof(ExpiryPeriod), strExpiryPeriod);
                RetentionPeriod = CanopyData.ExpiryTimes[expiryTime];
            }

            private void cbxKeepLast_Clicked(object sender, System.Windows.RoutedEventArgs e)
            {
                this.KeepLast = (bool)((System.Windows.Controls.CheckBox)sender).IsChecked;
            }

            /// <summary>
            /// Recomputes only the path text width when the list box width changes; it expects the
            /// TextBlock at child index 1, as ForDisplay places it, and needs ForDisplay to have
            /// run first.
            /// </summary>
            public void Resize(double lbxWidth)
            {
                ((System.Windows.Controls.TextBlock)bkpFldrDetails.Children[1]).Width= CalcTextBlockWidth(lbxWidth);
            }
            /// <summary>
            /// Starts from the list box width less the scrollbar allowance and subtracts the Width
            /// of every child that is not a TextBlock; margins are not counted. Example: 500 - 54 =
            /// 446, then minus 15 + 40 + 80 + 80 + 15 = 230, giving 216.
            /// </summary>
            private double CalcTextBlockWidth(double lbxWidth)
            {
                double newSize = lbxWidth - CanopyData.BackupFldr.SCROLLBARWIDTH;
                // dynamic lets Width be read from each child without casting to a specific control
                // type.
                foreach (dynamic r in bkpFldrDetails.Children) {
                    if (r.GetType() != typeof(TextBlock))
                    {
                        newSize -= r.Width;
                    }
                }
                return newSize;
            }
            #endregion Methods
        }//End class BackupFldr

        /// <summary>
        /// A destination folder for backups together with its display row, which is built once in
        /// the constructor and reused by every ForDisplay call. The path can be set only through
        /// the constructor.
        /// </summary>
        public class CanopyFolder
        {
            private bool _IsRemovableDrive = true;
            #region Properties
            private StackPanel _dspyCanopyFldr;
            private string _FldrPath;

            public string FldrPath
            { get => _FldrPath; private set => _FldrPath = value; }
            public bool RemovableDrive
            { get => _IsRemovableDrive; private set => _IsRemovableDrive = value; }
            public int ListBoxIdx { get; set; }
            #endregion

            #region Methods
            /// <summary>
            /// Builds the row right away: a fixed-width path text that opens the folder on
            /// double-click, and a check box that edits the removable-drive flag.
            /// </summary>
            public CanopyFolder(string FolderPath, bool IsRemovableDrive = false)
            {
                _FldrPath = FolderPath;
                _IsRemovableDrive = IsRemovableDrive;

                _dspyCanopyFldr = new System.Windows.Controls.StackPanel();
                _dspyCanopyFldr.Name = "stkpnlCanopyFolder";
                _dspyCanopyFldr.Orientation = System.Windows.Controls.Orientation.Horizontal;
                System.Windows.Controls.TextBlock txtLocn = new System.Windows.Controls.TextBlock();
                txtLocn.Name = "txtLocn";
                txtLocn.Width = 151;
                txtLocn.Margin = new Thickness(0,0,5,0);
                txtLocn.Text = _FldrPath;
                txtLocn.MouseLeftButtonDown += new MouseButtonEventHandler(txtLocn_MouseDoubleClick);
                _dspyCanopyFldr.Children.Add(txtLocn);

                System.Windows.Controls.CheckBox cbxRemovableDrive = new System.Windows.Controls.CheckBox();
                cbxRemovableDrive.Name = "cbxRemovable";
                cbxRemovableDrive.Margin = new Thickness(0, 0, 5, 0);
                cbxRemovableDrive.IsChecked = _IsRemovableDrive;
                cbxRemovableDrive.Click += new System.Windows.RoutedEventHandler(cbxRemovableDrive_Clicked);
                _dspyCanopyFldr.Children.Add(cbxRemovableDrive);
            }
            public StackPanel ForDisplay()
            {
                return (_dspyCanopyFldr);
            }
            private void txtLocn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                if (e.ClickCount == 2)
                {
                    System.Diagnostics.Process.Start(this.FldrPath);
                }
            }

            private void cbxRemovableDrive_Clicked(object sender, System.Windows.RoutedEventArgs e)
            {
                // Writes the backing field directly, because the property setter is private to the
                // class.
                this._IsRemovableDrive = (bool)((System.Windows.Controls.CheckBox)sender).IsChecked;
            }
            #endregion Methods
        }//End Class CanopyFolder

        public bool ContainsBackupFolder(string pathFolder)
        {
            return (IndexOfBackupFolder(pathFolder) >= 0);
        }
        /// <summary>
        /// Exact, case-sensitive string comparison. The loop does not stop at the first hit, so for
        /// duplicate paths the last index is returned, and -1 when there is none.
        /// </summary>
        public int IndexOfBackupFolder(string pathFolder)
        {
            int retval = -1;

            for (int i = 0; i < lstBkpFldrs.Count; i++)
            {
                if (lstBkpFldrs[i].FldrPath == pathFolder)
                {
                    retval = i;
                }
            }
            return retval;
        }
        public bool ContainsCanopy(string pathFolder)
        {
            return (IndexOfCanopyFolder(pathFolder) >= 0);
        }
        /// <summary>
        /// Same search as IndexOfBackupFolder over the canopy list. Load uses it, through
        /// ContainsCanopy, to reject duplicate canopy paths.
        /// </summary>
        public int IndexOfCanopyFolder(string pathFolder)
        {
            int retval = -1;

            for (int i = 0; i < lstCanopys.Count; i++)
            {
                if (lstCanopys[i].FldrPath == pathFolder)
                {
                    retval = i;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns "" when the folder has no path. Otherwise it builds
        /// LocnCanopy\&lt;user&gt;\{&lt;machine&gt;}\[&lt;drive letter&gt;]\&lt;rest of path&gt;,
        /// adds a period prefix to the file name when KeepInPeriod is set, and then adds the
        /// last-write stamp and an optional retention suffix. fromName must be a full path such as
        /// "C:\Data\report.txt".
        /// </summary>
        public string BuildDestName(BackupFldr bkpfldr, string fromName)
        {
            string retval = "";
            if (bkpfldr.FldrPath != null)
            {
                retval = Path.Combine(LocnCanopy, Environment.UserName, "{" + Environment.MachineName + "}");
                // The first character of the source path, for example "C", becomes a bracketed
                // drive folder.
                retval = Path.Combine(retval, "[" + fromName.Substring(0, 1) + "]");

                if (bkpfldr.KeepInPeriod.Equals(""))
                {
                    // Substring(3) drops the "C:\" part. For example, "C:\Data\report.txt" gives
                    // Data\report.txt under the drive folder.
                    retval = Path.Combine(retval, fromName.Substring(3));
                }
                else
                {
                    // With a period such as "D7", the directory part becomes the folder and the
                    // file is named "[D7]-report.txt", so copies kept for different periods do not
                    // collide.
                    retval = Path.Combine(retval, Path.GetDirectoryName(fromName).Substring(3));
                    retval = Path.Combine(retval, "[" + bkpfldr.KeepInPeriod + "]-" + Path.GetFileName(fromName));
                }

                retval += File.GetLastWriteTime(fromName).ToString(fmtDateTimeStamp);
                // The suffix is "^", then "k" if KeepLast is set or "x" if not, then the retention
                // code. For example, KeepLast with "M12" adds "^kM12". Nothing is added when
                // RetentionPeriod is empty.
                retval += (bkpfldr.RetentionPeriod.Equals("") ? "" : "^" +(bkpfldr.KeepLast ? "k": "x") + bkpfldr.RetentionPeriod);
            }
            return retval;
        }//end BuildDestName

        /// <summary>
        /// Returns now minus the coded span, for example "D7" gives seven days ago and "M3" three
        /// months ago. An empty code returns now, and any letter other than "D" is read as months.
        /// Null input throws at Equals.
        /// </summary>
        public DateTime TimePeriodStartsAt(string TimeFrame)
        {
            DateTime retval = DateTime.Now;
            if (!TimeFrame.Equals(""))
            {
                string indicator = TimeFrame.Substring(0, 1);
                // A count that cannot be parsed becomes 0, so the result is simply now.
                int.TryParse(TimeFrame.Substring(1), out int frameToStart);
                if (indicator == "D")
                {
                    retval = retval.AddDays(-frameToStart);
                }
                else
                {
                    retval = retval.AddMonths(-frameToStart);
                }
            }
            return retval;
        }//end TimePeriodStartsAt

        /// <summary>
        /// Hides the base Load and reads the profile JSON whose path VerifyFileName resolves.
        /// JavaScriptSerializer returns the top-level object as string-keyed pairs, and each
        /// recognised key is copied into this object while unknown keys are ignored.
        /// </summary>
        public new void Load(string jsonFileName = null, string fldrPath = null)
        {
            string jsonFile = File.ReadAllText(VerifyFileName(jsonFileName, fldrPath, true));
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            dynamic deserializedObject = serializer.DeserializeObject(jsonFile);
            foreach(var item in deserializedObject)
            {
                // Each top-level pair is cast so its key can be switched on; at runtime the
                // dynamic value is a plain object.
                var csItem = (KeyValuePair<string, dynamic>)item;
                switch (csItem.Key)
                {
                    case "DfltKeepGenerations":
                        // A value that is not a whole number leaves the default set to 0.
                        int.TryParse(csItem.Value.ToString(), out dfltKeepGenerations);
                        break;
                    case "DfltKeepInPeriod":
                        dfltKeepInPeriod = csItem.Value.ToString();
                        break;
                    case "lastRun":
                        lastRun = Convert.ToDateTime(csItem.Value).ToLocalTime();
                        break;
                    case "lstBkpFldrs":
                        var bkpfldrs = csItem.Value;
                        // Each entry must hold every key read below, or the dictionary indexer
                        // throws KeyNotFoundException. Nested JSON objects arrive as string-keyed
                        // dictionaries.
                        foreach (var bkpfldr in bkpfldrs)
                        {
                            // Placeholder tokens in a stored path are replaced with the current
                            // user name, so one profile can serve different accounts.
                            string[] tmpDirs = { "%USERNAME%", "%MYDOCUMENTS%" };
                            Dictionary<string, dynamic> bkpFldtls = (Dictionary < string, dynamic >)bkpfldr;
                            BackupFldr wrkFldr = new BackupFldr();
                            wrkFldr.Active = (bool)bkpFldtls["Active"];
                            wrkFldr.FldrPath = (string)bkpFldtls["FldrPath"];
                            foreach (string tmpDir in tmpDirs)
                            {
                                // The presence check is made on an upper-cased copy of the path,
                                // while Replace then works on the path as stored.
                                if (wrkFldr.FldrPath.ToUpper().IndexOf(tmpDir) >= 0)
                                {
                                    wrkFldr.FldrPath = wrkFldr.FldrPath.Replace(tmpDir, Environment.UserName);
                                }
                            }
                            // The cast assumes the serializer produced an int for this number.
                            wrkFldr.KeepGenerations = (int)bkpFldtls["KeepGenerations"];
                            wrkFldr.KeepInPeriod = bkpFldtls["KeepInPeriod"].ToString();
                            wrkFldr.RetentionPeriod = bkpFldtls["RetentionPeriod"].ToString();
                            wrkFldr.DoFullBackup = (bool)bkpFldtls["DoFullBackup"];
                            wrkFldr.KeepLast = (bool)bkpFldtls["KeepLast"];
                            lstBkpFldrs.Add(wrkFldr);
                        }
                        break;
                    case "lstCanopys":
                        dynamic cnpys = csItem.Value;
                        foreach (var cnpy in cnpys)
                        {
                            var cnpydtls = (Dictionary<string, dynamic>)cnpy;
                            string p = cnpydtls["FldrPath"].ToString();
                            // A duplicate canopy path shows a message box and is skipped, so each
                            // path appears in lstCanopys only once.
                            if (ContainsCanopy(p))
                                MessageBox.Show("Canopy " + p + " can only be in the Cnaopy list once, discarding");
                            else
                            {
                                dtlsCnpyFldr = new CanopyFolder(p, Convert.ToBoolean(cnpydtls["RemovableDrive"]));
                                this.lstCanopys.Add(dtlsCnpyFldr);

                                // The first listed canopy that exists on disk becomes the backup
                                // location, unless LocnCanopy already has a value.
                                if (LocnCanopy == "" && Directory.Exists(dtlsCnpyFldr.FldrPath))
                                    LocnCanopy = dtlsCnpyFldr.FldrPath;
                            }
                        }
                        break;
                    case "ShowAllMsgs":
                        // Convert.ToBoolean accepts both a JSON boolean and strings such as
                        // "true".
                        ShowAllMessages = Convert.ToBoolean(csItem.Value);
                        break;
                    case "StandAloneMode":
                        StandAloneMode = Convert.ToBoolean(csItem.Value);
                        break;
                    default:
                        break;
                }
            }
        }

    }//end CanopyData

}//end namespace CanopyRestore
