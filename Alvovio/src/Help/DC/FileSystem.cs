using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;

namespace Alvovio.Help.DC
{
    public enum HashType { Md5, Sha1, Sha256 }

    /// <summary>What a file's collected contents are; Html is added as a flag when an HTML copy exists.</summary>
    [Flags]
    public enum FormatType { None = 0, Text = 1, Xml = 2, Html = 4, Binary = 8, Unknown = 32 }

    /// <summary>Which part of a file its stored contents hold.</summary>
    public enum ContentPart { None, Normal, Entirely, Beginning, Tail }

    /// <summary>What a contents read does with a file larger than its limit.</summary>
    public enum SizeExceededAction { Truncate, Tail, DoNothing }

    /// <summary>How far a folder collection goes: the folder, one level, one level without the folder, or the tree.</summary>
    public enum CollectType { Dir, Branch, BranchOnly, Tree }

    public enum CollectionResult { Success, FileNotFound, NotFiltered }

    public enum ExecutableFileType { NotExecutable, MaybeExecutable, ELF }

    public enum SigStatusType { NotChecked, Unknown, NotPresent, NotSupported, Valid, Invalid }

    public enum FileDateType { NotSet, Accessed, Created, Modified, CreatedOrModified }

    /// <summary>The permission bits of a Unix file (as in stat's st_mode).</summary>
    [Flags]
    public enum UnixFileAccessPermissions
    {
        None = 0, OtherExecute = 1, OtherWrite = 2, OtherRead = 4, GroupExecute = 8, GroupWrite = 16, GroupRead = 32,
        UserExecute = 64, UserWrite = 128, UserRead = 256
    }

    [Flags]
    public enum UnixFileSpecialAttributes { None = 0, Sticky = 512, SetGroupId = 1024, SetUserId = 2048 }

    public enum UnixFileTypes
    {
        None = 0, Fifo = 0x1000, CharacterDevice = 0x2000, Directory = 0x4000, BlockDevice = 0x6000,
        RegularFile = 0x8000, SymbolicLink = 0xA000, Socket = 0xC000
    }

    /// <summary>What a Unix file system object adds to a file or folder.</summary>
    public interface IUnixFs
    {
        UnixFileAccessPermissions FileAccessPermission { get; }
        long OwnerUserId { get; }
        long OwnerGroupId { get; }
    }

    /// <summary>Tells whether a file is collected, from its info and an open stream of its contents.</summary>
    public delegate bool FileExaminerFn(IFileInfo info, FileStream contents);

    /// <summary>Called with the count of files done so far.</summary>
    public delegate void ProgressCallbackFn(int done);

    /// <summary>A file or folder as the report holds it.</summary>
    public interface IFsObject
    {
        FileAttributes Attributes { get; set; }
        long Error { get; }
        bool Exists { get; }
        bool HasPermissions { get; set; }
        bool HasPermissionsDb(Db db);
        bool IsError { get; }
        string Name { get; }
        string NativePath { get; }
        IDirectoryInfo Parent { get; set; }
        long ParentUID { get; }
        uint ReparseTag { get; }
        string ShortName { get; }
        DateTime TimeAccessed { get; }
        DateTime TimeCreated { get; }
        DateTime TimeModified { get; }
        long UID { get; }
        IDirectoryInfo Wow64Parent { get; set; }
        long Wow64ParentUID { get; }
    }

    public interface IDirectoryInfo : IFsObject
    {
        /// <summary>True when all the folder's files were collected.</summary>
        bool IsComplete { get; }
        void Store(Db db);
    }

    public interface IFileInfo : IFsObject
    {
        bool AreContentsCollected { get; set; }
        bool AreContentsCollectedInArchive { get; set; }
        bool AreContentsCollectedInDatabase { get; set; }
        string CollectedText { get; set; }
        long ContentsHtmlID { get; set; }
        long ContentsID { get; set; }
        ContentPart ContentsPart { get; set; }
        ExecutableFileType ExeFileType { get; set; }
        string Extension { get; set; }
        FormatType Format { get; set; }
        DateTime GetDate(FileDateType which);
        string GetPathInArchive();
        void SetPathInArchive(string path);
        bool IsHtmlContentCollectedInDatabase { get; set; }
        bool IsProtected { get; set; }
        bool IsEncrypted { get; set; }
        string MD5 { get; set; }
        string SHA1 { get; set; }
        string SHA256 { get; set; }
        SigStatusType SigStatus { get; set; }
        ulong Size { get; set; }
        void Store(Db db);
        void UpdateIsEncrypted(Db db);
        IFileVersion Version { get; set; }
    }

    public interface IFileVersion
    {
        long FileUID { get; }
        string Version { get; }
        string FileDescription { get; }
        string Comments { get; }
        string CompanyName { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        bool Collected { get; }
        void Store(Db db);
    }

    /// <summary>
    /// Collects files and folders into the report: FsFiles and FsDirectories rows, hashes,
    /// contents (Blob rows) and whole files (Files.7z in the private temp folder).
    /// </summary>
    public interface IFileInfoCollector
    {
        bool AllowMultipleArchivePaths { get; set; }
        long CollectFileInfo(string file_path, SystemView view);
        long CollectFileHash(string path, HashType hash_type, SystemView view);
        void CollectSigAndHash(IFileInfo file, bool hash_if_sig_valid = true, bool write_to_db = true);
        long CollectFileContents(string file_path, SystemView view, FormatType format = FormatType.None, uint size_limit = Int32.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Truncate);
        bool CollectFileContents(long file_uid, FormatType format = FormatType.None, uint size_limit = Int32.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Truncate);
        CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive = null, FileExaminerFn filter = null);
        int CollectWholeFiles(Dictionary<long, string> files, ProgressCallbackFn fn = null);
        long CollectAllFilesInDirectory(string directory_path, SystemView view, List<long> out_uids = null);
        long CollectDirectoryTree(string directory_path, SystemView view, List<long> out_uids = null);
        List<long> CollectDirectoriesInfo(string wildcard_expr, SystemView view, List<string> exclude_subdirs, CollectType collect, bool collect_file_info, List<long> root_uids);
        List<long> CollectFilesInfo(string wildcard_expr, SystemView view);
        List<long> CollectFilesInfo(string wildcard_expr, SystemView view, List<string> exclude_directories, Dictionary<long, PathMap> outRelativePathMap, string instancename, Set<string> file_extensions);
        List<long> CollectFilesInfo(string directory, string wildcard_expr, SystemView view);
        long CollectDirectoryInfo(string directory_path, SystemView view);
        void CollectDirectoryStats(string directory_path, SystemView view, CollectType collect, List<string> exclude);
        void GetNativePathsFromViews(string path, out string native_path_for_wow64, out string native_path);
    }

    /// <summary>An archive of collected files (Files.7z).</summary>
    public interface IArchive
    {
        bool AddFile(string source_path, string path_in_archive, ProgressCallbackFn fn, SystemView view);
        long AddFiles(string[] source_paths, string[] paths_in_archive, ProgressCallbackFn fileAddedCallbackIn = null);
        bool ExtractFile(string path_in_archive, string destination_path, ProgressCallbackFn fn = null);
        void ListPackedFiles(ref List<IZipFileInfo> files);
    }

    /// <summary>One file packed in an archive.</summary>
    public interface IZipFileInfo
    {
        string filename { get; }
        ulong fileSize { get; }
        FileAttributes attrib { get; }
        DateTime aTime { get; }
        DateTime cTime { get; }
        DateTime mTime { get; }
    }

    public interface IFileSystem
    {
        string GetSymbolicLinkTarget(string path);
    }

    public interface ISetFsDrive
    {
        void Set(FsDrive fsDrive);
    }

    /// <summary>Adds what a platform knows of a drive to its FsDrive row.</summary>
    public interface IDriveExtended : ISetFsDrive
    {
    }
}
