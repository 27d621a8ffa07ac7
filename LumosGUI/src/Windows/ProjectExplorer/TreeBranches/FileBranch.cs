/*
 * Lists the user-imported file resources held by the kernel and lets the user add more files,
 * either by dropping them from the shell or by choosing them in a dialog. Both paths keep only
 * paths that exist as files and pass (source path, stored name) pairs to saveFilesToKernel. That
 * method starts an asynchronous copy and shows a wait screen that polls a shared NewFileContext
 * for progress. It then adds one node for each resource that was stored successfully.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Resource;
using LumosLIB.GUI;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches {
    /// <summary>
    /// Contains imported Files.
    /// The "FileBranch" contains all the files that have been imported and that are available everywhere in project.
    /// </summary>
    internal class FileBranch : AbstractExplorerBranch {
        private static readonly ILumosLog log = LumosLogger.getInstance<FileBranch>();

        public FileBranch() : base("Files", T._("Files")) {
            base.AllowedNodeSorting = ENodeSorting.Unlimited;
        }

        public override string ImageKey {
            get { return "import_16"; }
        }

        public override IEnumerable<TextBlock> Description {
            get {
                yield return new TextBlock() {
                    Text = T._("The \"{0}\" branch contains all the files in a project. Files can be of any type you want to take with you. Some filetypes like audio files can be used in BrisaBex in e.g. audio player (not available yet)",
                        this.DisplayName)
                };
            }
        }

        /// <summary>
        /// Headlines in Details-View
        /// </summary>
        protected override IEnumerable<string> DetailHeadlinesInternal {
            get {
                return new[] {
                                 T._("Details")
                             };
            }
        }

        /// <summary>
        /// Only a FileNode gets detail text, as a single entry that matches the single "Details"
        /// headline; any other node falls back to the base implementation.
        /// </summary>
        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node) {
            if (node is FileNode) {
                FileNode fn = (FileNode)node;
                return new[] {
                                 fn.Details
                             };
            }
            return base.GetDetailInfoInternal(node);
        }

        public override void loadProjectFromKernel() {
            // Only resources flagged UserImported become nodes. This is the flag saveFileToKernel
            // sets on every file it imports, so imported files reappear on the next load.
            foreach (LumosResourceMetadata fileInKernel in ResourceManager.getInstance().allResources(EResourceType.FILE)
                .Where(c => c.UserImported)) {

                base.AddSubNode(new FileNode(fileInKernel));
            }
        }

        #region Drag'n'Drop

        public override bool CanDrop(params IProjectExplorerNode[] nodes) {
            return base.CanDrop<FileNode>(nodes);
        }

        public override bool CanDrop(string[] formats, out string format) {
            // A shell file drop is accepted by reporting FileDrop as the chosen format, so
            // DropData later receives that format; other formats are left to the base class.
            if (formats.NullToEmpty().Contains(DataFormats.FileDrop)) {
                format = DataFormats.FileDrop;
                return true;
            }
            return base.CanDrop(formats, out format);
        }

        /// <summary>
        /// Execute droping.
        /// </summary>
        /// <param name="data">data in a format. supports Nodes, String[]</param>
        /// <param name="format">Data format. can be null or whatever you want. just to give a hint.</param>
        public override void DropData(object data, string format) {
            if (DataFormats.FileDrop.Equals(format) && data is string[]) {
                string[] files = (string[])data;
                // Paths that are not existing files, such as dropped folders, are discarded. The
                // stored name is the file-name part, so "C:\music\song.mp3" becomes "song.mp3".
                List<Pair<string, string>> realFiles = files.Where(c => File.Exists(c))
                    .Select(c => Pair.Create(c, Path.GetFileName(c))).ToList();

                saveFilesToKernel(realFiles);

                return;
            }

            base.DropData(data, format);
        }

        #endregion

        #region MenuItems

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get {
                List<ActionItemMetadata> ret = new List<ActionItemMetadata>();
                ret.Add(new ActionItemMetadata("ActImportExport", this.ID, T._("Import Files"), this.ImageKey, EActionItemDisplayType.CONTEXT_MENU, 0, "0_FileBranch",
                    null, new ActionItemClick(ImportExport_Click), null, null));

                return ret.AsReadOnly();
            }
        }

        private void ImportExport_Click() {
            NewFile f = new NewFile();
            if (f.ShowDialog(WindowManager.getInstance().MainFormWindow) == DialogResult.OK) {
                // The dialog supplies its own pairs, so only the Left source path is checked for
                // existence and the Right name is kept as given.
                List<Pair<string, string>> realFiles = f.FileNames.Where(c => File.Exists(c.Left)).ToList();
                
                saveFilesToKernel(realFiles);
            }
        }
        #endregion

        /// <summary>
        /// just to make things a little easier.
        /// </summary>
        private class NewFileContext {
            /// <summary>
            /// These fields are shared between the copy task, which writes them, and the
            /// wait-screen callback, which reads them while the copy runs.
            /// </summary>
            public readonly ReadOnlyCollection<Pair<string, string>> Files;
            /// <summary>
            /// Counts bytes written across all files so far, not just the current file.
            /// </summary>
            public long BytesWritten;
            public string ActualFile;

            public NewFileContext(IEnumerable<Pair<string, string>> files) {
                // The input is copied into a list once, so Count and the iteration in the task
                // stay fixed.
                Files = files.NullToEmpty().ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// uses many files and inserts them in Kernel.
        /// </summary>
        /// <param name="files"></param>
        private void saveFilesToKernel(IEnumerable<Pair<string, string>> files) {
            if (files.Empty())
                return;

            // The total size is summed up front so progress can be a percentage of all files;
            // files of 300 and 700 bytes give 1000.
            var filesize = files.Select(c => new FileInfo(c.Left)).Sum(c => c.Length);

            var ctx = new NewFileContext(files);
            // The copy task is started before the wait screen exists, so it runs while ws.Wait
            // polls the context.
            Task<IEnumerable<LumosResourceMetadata>> task = saveFileToKernel(ctx);

            WaitScreen ws = new WaitScreen(T._("Importing Files, please wait..."), task, 200,
                true) {
                    Picture = "FileCopy.gif",
                };

            using (ws) {
                ws.Wait(delegate(out int? i, out string txt) {
                    // With 1000 bytes in total and 250 written, 250*100/1000 gives 25, and the
                    // multiplication is done in long before the int cast. A total size of zero
                    // reports 0 instead of dividing by zero.
                    i = filesize > 0 ? (int)(ctx.BytesWritten * 100 / filesize) : 0;
                    txt = ctx.ActualFile;
                });
            }

            // Result holds only the files that copied without error, so a file that failed gets no
            // node.
            foreach (var resource in task.Result) {
                base.AddSubNode(new FileNode(resource));
            }
        }

        /// <summary>
        /// Copies the files of the context into the Kernel and returns their Metadata.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private async Task<IEnumerable<LumosResourceMetadata>> saveFileToKernel(NewFileContext n) {
            List<LumosResourceMetadata> ret = new List<LumosResourceMetadata>();
            // A 1-based counter for the progress label, giving for example "(2/5) song.mp3".
            int i = 1;

            foreach (var fi in n.Files) {
                using (FileStream fs = File.OpenRead(fi.Left)) {
                    LumosResourceMetadata lrm = new LumosResourceMetadata(fi.Right, ELumosResourceType.FILE);
                    n.ActualFile = string.Format("({0}/{1}) {2}", i++, n.Files.Count, fi.Right);
                    lrm.UserImported = true;
                    Stream fileHandleStream = null;
                    try {
                        fileHandleStream = new ResourceHandleStream(ResourceManager.getInstance(), lrm, EResourceType.FILE, EResourceAccess.WRITE);
                        // The running total from earlier files is captured first, so the per-file
                        // position adds onto it: with 300 bytes already written and pos 100,
                        // BytesWritten becomes 400.
                        long offset = n.BytesWritten;
                        await LumosTools.CopyStreamAsync(fs, fileHandleStream, ResourceManager.getInstance().FileHandleBlocksize,
                            pos => n.BytesWritten = offset + pos);
                        // Metadata is recorded only after the whole stream has been copied without
                        // an exception.
                        ret.Add(lrm);
                    } catch (FileNotFoundException e) {
                        log.Error("Unable to save File {0} to Project: {1}", e, fi.Left, e.Message);
                    } finally {
                        // The resource stream is disposed even when the copy fails, while the
                        // source FileStream is closed by its using block.
                        if (fileHandleStream != null)
                            fileHandleStream.Dispose();
                    }

                }
            }

            return ret;
        }
    }
}
