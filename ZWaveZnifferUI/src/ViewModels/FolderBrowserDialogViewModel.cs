/*
 * Dialog model for picking a folder. FolderBrowseCommand opens the Windows Forms folder browser at
 * the current FolderPath and writes the chosen path back. OkCommand's can-execute predicate
 * requires a non-empty FolderPath before it invokes Close, which the host assigns.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using Utils.UI;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;
    using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

    public class FolderBrowserDialogViewModel : EntityBase, IFolderBrowserModel, IDialogModel
    {
        private string _folderPath;

        public FolderBrowserDialogViewModel()
        {
            this.OkCommand = new CommandBase((x, y) => this.Close(), p => !string.IsNullOrEmpty(this.FolderPath));

            this.FolderBrowseCommand = new CommandBase(
                (x, y) =>
                    {
                        // Seeding SelectedPath with the current path makes the browser reopen at
                        // the last chosen folder.
                        var folderBrowserDialog = new FolderBrowserDialog { Description = "Select folder", SelectedPath = this.FolderPath };

                        // FolderPath changes only when the user confirms with OK; cancelling
                        // leaves it as it was.
                        if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            this.FolderPath = folderBrowserDialog.SelectedPath;
                        }
                    },
                null); }

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public CommandBase FolderBrowseCommand { get; set; }

        public string FolderPath
        {
            get { return this._folderPath; }
            set
            {
                this._folderPath = value;
                this.Notify("FolderPath");
            }
        }
    }
}
