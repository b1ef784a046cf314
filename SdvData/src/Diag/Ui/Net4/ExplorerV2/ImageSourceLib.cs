/*
 * Loads the open and closed folder icons once from the application's resources. FolderImage picks
 * the open icon for an expanded node and the closed one otherwise. The IsExpanded setter raises a
 * change for ImageSource, so the icon switches when a node expands or collapses.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    internal static class ImageSourceLib
    {
        private static readonly ImageSource _folderClosed = new BitmapImage(new Uri("pack://application:,,,/SdvData;component/Images/Directory.png"));
        private static readonly ImageSource _folderOpen = new BitmapImage(new Uri("pack://application:,,,/SdvData;component/Images/FolderOpen16.png"));

        internal static ImageSource FolderImage(this TreeItemViewModel viewModel)
        {
            return viewModel.IsExpanded ? _folderOpen : _folderClosed;
        }
    }
}
