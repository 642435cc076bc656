/*
 * Lets the results list accept dropped file-system paths while enabled. Processing is deferred to
 * background dispatcher priority, so the drop returns first. Folders are then imported and files
 * queued for analysis. In cue development mode, a single dropped XML or CSV file is instead read
 * as cue points and passed on as (path, cue list) pairs. ResolveSongPath maps a path from those
 * files to an existing file by rebasing it onto a fixed root folder, trying fixed subfolders and
 * recursively stripping file-name suffixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using IxleLia.Domain;
using IxleLia.Framework.UI.DragDrop;
using IxleLia.Messages;
using IxleLia.UI.ViewModels;
using System.Text.RegularExpressions;

namespace IxleLia.UI.Views
{
    public class SearchResultsViewDropTargetAdvisor : DropTargetAdvisorBase
    {
        /// <summary>
        /// Must be set before any drop is processed, because ProcessDrop dereferences it without a
        /// null check.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(SearchResultsViewModel), typeof(SearchResultsViewDropTargetAdvisor), new UIPropertyMetadata(null));
        /// <summary>
        /// Defaults to false, so drops are refused until this is bound or set to true.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(SearchResultsViewDropTargetAdvisor), new UIPropertyMetadata(false));

        public SearchResultsViewModel ViewModel
        {
            get { return (SearchResultsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public override bool IsValidDataObject(IDataObject obj)
        {
            // Refuses data that carries the AnalyzeSongsViewSourceId format, so items dragged out
            // of that view are not accepted here.
            return IsEnabled && obj.GetDataPresent(DataFormats.FileDrop) && !obj.GetDataPresent(DataFormatIdentifiers.AnalyzeSongsViewSourceId);
        }

        public override void OnDropCompleted(IDataObject obj, Point dropPoint)
        {
            // A drop carrying the Songs format is ignored even when it also carries FileDrop.
            if (obj.GetDataPresent(DataFormatIdentifiers.Songs))
            {
                return;
            }
            if (!obj.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }
            string[] rawPaths = obj.GetData(DataFormats.FileDrop, true) as string[];
            if (rawPaths == null)
            {
                return;
            }
            // Queued at Background priority so the drag-drop call returns before folders and files
            // are processed.
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => ProcessDrop(rawPaths)), DispatcherPriority.Background);
        }

        private void ProcessDrop(string[] rawPaths)
        {
            // When editing is not allowed, the analysis queue is selected before anything is
            // added.
            if (!ViewModel.IsEditAllowed)
            {
                ViewModel.SelectAnalysisQueue();
            }

            // Special cue point XML file supported for cue point engine development.
            if (ViewModel.CueDevMode)
            {
                // The cue import only applies to exactly one dropped file. The ToLower call makes
                // the extension check case-insensitive. Two XML files fall through to normal
                // analysis.
                if (rawPaths.Length == 1 && rawPaths[0].ToLower().EndsWith(".xml"))
                {
                    DropXmlFile(rawPaths[0]);
                    return;
                }

                if (rawPaths.Length == 1 && rawPaths[0].ToLower().EndsWith(".csv")) {
                    DropCsvFile(rawPaths[0]);
                    return;
                }
            }

            // Folders and files are split by IsDirectory on the entries DragPathInfo returns from
            // the raw paths.
            List<DragPathInfo> dragInfo = DragPathInfo.GetValidDragPaths(rawPaths).ToList();

            // First import any folders...
            foreach (var folder in dragInfo.Where(p => p.IsDirectory))
            {
                ViewModel.AddFolder(folder.Path);
            }

            // ... then analyze any files.
            IEnumerable<string> filePathsToAnalyze = dragInfo.Where(p => !p.IsDirectory).Select(p => p.Path);
            ViewModel.AnalyzeFiles(filePathsToAnalyze);
        }

        private void DropXmlFile(string path)
        {
            // Each root child must have a FileName attribute and a first child element whose
            // children carry StartTime, EndTime and EnergyLevel attributes. A missing piece
            // throws. Example: points (0,30) and (30,95) give cues 0, 30 and 95, since each
            // StartTime becomes a cue and the last EndTime is appended as the closing cue.
            var resultPackages = new List<(string, List<CuePoint>)>();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                string fileName = node.Attributes["FileName"].InnerText;
                var songLength = 0.0;
                List<CuePoint> cuePoints = new List<CuePoint>();
                foreach (XmlNode point in node.ChildNodes[0].ChildNodes)
                {
                    var startTime = Convert.ToDouble(point.Attributes["StartTime"].InnerText);
                    var endTime = Convert.ToDouble(point.Attributes["EndTime"].InnerText);
                    var energyLevel = Convert.ToInt32(point.Attributes["EnergyLevel"].InnerText);
                    var nextCuePoint = new CuePoint { Time = startTime };
                    cuePoints.Add(nextCuePoint);
                    songLength = endTime;
                }

                // A song is added only if it has at least one point and ResolveSongPath returns a
                // non-blank path.
                if (cuePoints.Count >= 1)
                {
                    var lastCuePoint = new CuePoint { Time = songLength };
                    cuePoints.Add(lastCuePoint);
                    fileName = ResolveSongPath(fileName);
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        resultPackages.Add((fileName, cuePoints));
                    }
                }
            }
            ViewModel.AnalyzeFiles(resultPackages);
        }

        private void DropCsvFile(string path) {

            // The first line is read and discarded as a header. Each later row needs at least nine
            // fields, or fields[8] throws.
            bool firstRowIsTitle = true;
            var resultPackages = new List<(string, List<CuePoint>)>();

            using (StreamReader sr = File.OpenText(path)) {

                string line = "";

                if (firstRowIsTitle) {
                    line = sr.ReadLine();
                }

                while ((line = sr.ReadLine()) != null) {

                    string[] fields = SplitCSV(line);

                    List<CuePoint> cuePoints = new List<CuePoint>();
                    string fileName = fields[8];
                    // Only the file name from column index 8 is kept and joined to the CSV's own
                    // folder. ResolveSongPath is not used here.
                    fileName = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(fileName));

                    var songLength = 0.0;
                    // Every field from index 15 onward is a cue time. Example: 10, 40, 200 gives
                    // cues 10, 40, 200, then 200 again as the closing cue. A row with no such
                    // fields is still added, with an empty list.
                    for (int f = 15; f < fields.Length; f++) {
                        var nextCuePoint = new CuePoint { Time = double.Parse(fields[f]) };
                        cuePoints.Add(nextCuePoint);
                        songLength = nextCuePoint.Time;
                    }

                    if (cuePoints.Count >= 1) {
                        cuePoints.Add(new CuePoint { Time = songLength });
                    }

                    resultPackages.Add((fileName, cuePoints));

                }
            }
            ViewModel.AnalyzeFiles(resultPackages);
        }

        public static string[] SplitCSV(string input) {
            // Each match is one field plus its leading comma. A quoted field may contain commas
            // and doubled quotes. Example: a,"b,c", splits into a, b,c and an empty string. A
            // leading comma yields a zero-length first match, which becomes an empty string.
            Regex csvSplit = new Regex("(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);
            List<string> list = new List<string>();
            string curr = null;
            foreach (Match match in csvSplit.Matches(input)) {
                curr = match.Value;
                if (0 == curr.Length) {
                    list.Add("");
                } else {
                    curr = curr.TrimStart(',');
                    // Trim removes only outer spaces and quotes, so doubled quotes inside a field
                    // stay doubled.
                    curr = curr.Trim(' ', '"');
                    list.Add(curr);
                }
            }
            return list.ToArray();
        }


        public static string GetDropboxFolder() {
            // The fixed root that every path rewrite in ResolveSongPath builds on.
            return @"C:\Dropbox";
        }

        public static string ResolveSongPath(string fileName, int recursion = 0) {
            string origFileName = fileName;

            var dropbox = GetDropboxFolder();
            // The +8 below is the length of "Dropbox\". Example: D:\Users\x\Dropbox\Music\a.mp3
            // becomes C:\Dropbox\Music\a.mp3.
            var dropBoxIndex = fileName.IndexOf("Dropbox\\", 0, StringComparison.CurrentCultureIgnoreCase);

            if (dropBoxIndex >= 0) {
                fileName = Path.Combine(dropbox, fileName.Substring(dropBoxIndex + 8));
            }

            if (!File.Exists(fileName)) {
                // Each fallback runs only if the current candidate is still missing. This one
                // keeps the path from the collection folder marker onward, directly under the
                // root.
                var dropBoxIndex3 = fileName.IndexOf("2013 DJ Collection\\", 0, StringComparison.CurrentCultureIgnoreCase);
                if (dropBoxIndex3 >= 0) {
                    fileName = Path.Combine(dropbox, fileName.Substring(dropBoxIndex3));
                }
            }

            if (!File.Exists(fileName)) {
                // Same marker as above, but placed under a subfolder of the root. It works on the
                // candidate left by the previous step.
                var dropBoxIndex3 = fileName.IndexOf("2013 DJ Collection\\", 0, StringComparison.CurrentCultureIgnoreCase);
                if (dropBoxIndex3 >= 0) {
                    fileName = Path.Combine(dropbox + "\\2013 Music", fileName.Substring(dropBoxIndex3));
                }
            }

            if (!File.Exists(fileName)) {
                // The next three steps try fixed subfolders in order using the file name alone. If
                // none exists, fileName is left as the last candidate.
                fileName = dropbox + "\\2015 DJ Collection\\" + "Top 40\\" + Path.GetFileName(fileName);
            }

            if (!File.Exists(fileName)) {
                fileName = dropbox + "\\2015 DJ Collection\\" + "Mid-Set\\" + Path.GetFileName(fileName);
            }

            if (!File.Exists(fileName)) {
                fileName = dropbox + "\\2015 DJ Collection\\" + "Best of Hip Hop\\" + Path.GetFileName(fileName);
            }

            // Recursive calls pass recursion + 1, so stripping nests at most three levels. At
            // depth 3 the current candidate is returned without further tries.
            if (recursion > 2) {
                return fileName;
            }

            // Some MixMeister file paths include this added weirdness. Removing it helps IMK find the file. 
            if (!File.Exists(fileName)) {
                // Works on the original argument, not the rewritten candidate. Everything up to
                // and including the first "- " is dropped. Example: 01 - Song.mp3 becomes
                // Song.mp3.
                var folder = Path.GetFileName(origFileName);
                int dash = folder.IndexOf("- ");
                if (dash >= 0) {
                    fileName = ResolveSongPath(Path.Combine(Path.GetDirectoryName(origFileName) + "\\" + folder.Substring(dash + 2)), recursion + 1);
                }
            }

            if (!File.Exists(fileName)) {
                var folder = Path.GetFileName(origFileName);
                // Removes the 4-character "._pn". Example: Song._pn.mp3 becomes Song.mp3.
                int dash = folder.IndexOf("._pn");
                if (dash >= 0) {
                    fileName = ResolveSongPath(Path.Combine(Path.GetDirectoryName(origFileName) + "\\" + folder.Substring(0, dash) + folder.Substring(dash + 4)), recursion + 1);
                }
            }

            if (!File.Exists(fileName)) {
                var folder = Path.GetFileName(origFileName);
                // Removes the 3-character "_pn". Example: Song_pn.mp3 becomes Song.mp3.
                int dash = folder.IndexOf("_pn");
                if (dash >= 0) {
                    fileName = ResolveSongPath(Path.Combine(Path.GetDirectoryName(origFileName) + "\\" + folder.Substring(0, dash) + folder.Substring(dash + 3)), recursion + 1);
                }
            }

            if (!File.Exists(fileName)) {
                var folder = Path.GetFileName(origFileName);
                // Removes the 4-character " (1)". Example: Song (1).mp3 becomes Song.mp3.
                int dash = folder.IndexOf(" (1)");
                if (dash >= 0) {
                    fileName = ResolveSongPath(Path.Combine(Path.GetDirectoryName(origFileName) + "\\" + folder.Substring(0, dash) + folder.Substring(dash + 4)), recursion + 1);
                }
            }

            // Only the top-level call reports failure as an empty string, which DropXmlFile skips.
            // Nested calls return their last candidate so the caller's own File.Exists checks
            // decide.
            if (!File.Exists(fileName) && recursion == 0) {
                return "";
            }

            return fileName;
        }

    }
}
