namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>The icons of registry items: indexes into the FileType icon set the registry lists share.</summary>
    public static class RegistryIconHelper
    {
        public enum RegItemTypes
        {
            /// <summary>A key whose permissions were collected.</summary>
            Key = FileDirListModel.FileType.Directory_With_Permissions,
            KeyNoPermissions = FileDirListModel.FileType.Directory,
            KeyError = FileDirListModel.FileType.MissingDirectory,
            Value = FileDirListModel.FileType.File
        }
    }
}
