/*
 * Checks a download server for a newer viewer installer, then downloads and verifies it.
 * CheckWebVersion must run first: through GetVersion it reads a comma-separated version file,
 * stores the new version, installer name and expected MD5, and sets Status. DownLoad then fetches
 * that installer into DLFileDir, reporting progress to an optional BackgroundWorker. CheckFileMD5
 * then compares the file's hash with the stored one. When a worker is present, failures are thrown
 * for the worker to handle; without one, they are shown to the user and Error is returned.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;

using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
	public class WebVersion
	{
        // The version file . It's read first to determine the latest version
        const string ST_VIEWER_VERS = "SymDiagViewerVer.txt";
        
        // The base path for the site. Can be http or https.
        const string ST_SITE_VERS_HTTPS = "https://downloads.example/viewer/";

        // Install file
        public const string STV_MSI_FILE = "Setup_BrileRoViewer.msi";

        /// <summary>
        /// Starts as the default installer name. GetVersion replaces it with the name read from the
        /// version file, and both the download URL and DLFileFullName use it.
        /// </summary>
        string m_DLFilename = STV_MSI_FILE;

        /// <summary>
        /// Header list passed to every request this class makes, for the version file and for the
        /// installer alike; it sets the Authorization header.
        /// </summary>
        List<SdWebHeader> SdWebHeaders = new List<SdWebHeader>
            {
                new SdWebHeader(
                    SdWebHeader.SdWebHeaderActionType.Set,
                    HttpRequestHeader.Authorization,
                    "Basic <BASIC_AUTH_CREDENTIALS>"
                )
            };

        // This is the server site for all files consolidated into one.
        const string STV_SITE_DL_HTTP = "https://downloads.example/viewer/";

        /// <summary>
        /// Unknown until CheckWebVersion sets it, and stays Unknown when the version file comes
        /// back empty.
        /// </summary>
        WebVersionStatus m_WebVersionStatus;

        string m_DLedFileDir;

        /// <summary>
        /// Running byte count for the current download. The public DownLoad resets it, and callers
        /// read it through BytesDownLoaded.
        /// </summary>
        long m_totalBytesRead = 0L;

        SdVersion m_NewVersion;
        /// <summary>
        /// Expected MD5 of the installer as hex text, taken from the version file; empty until
        /// GetVersion parses a well-formed file.
        /// </summary>
        string m_MD5;                
		
		/// <summary>
		/// version fo the installation file on the server.  For use only when status is Newer
		/// </summary>
		public SdVersion Version { get { return m_NewVersion; } }

        public string DLFileDir { get { return m_DLedFileDir;} set { m_DLedFileDir = value; } }

        /// <summary>
        /// DLFileDir must be set before this is read, since Path.Combine rejects a null part.
        /// </summary>
        public string DLFileFullName { get { return Path.Combine(m_DLedFileDir, m_DLFilename); } }

		public WebVersionStatus Status { get { return m_WebVersionStatus; } }

        public long BytesDownLoaded { get { return m_totalBytesRead; } }


		
		/// <summary>
		/// Check to see if there is web version.
		/// </summary>
		public void CheckWebVersion(string version)
		{
			DebugLog.Current.Write(DebugLog.EntryType.MethodEnter);

			// Clears version, hash and status so that a repeated check never reports values left
			// over from an earlier one.
			InitVars();
			WebVersionAvailable webVersion = WebVersionAvailable.Unknown;

			webVersion = GetVersion();

			if (webVersion == WebVersionAvailable.Yes)
			{
				// Only a server version that compares Higher than the running one counts as Newer;
				// an equal or lower version counts as Older.
				if (Version.CompareTo(version) == SdVersion.Result.Higher)
				{
					m_WebVersionStatus = WebVersionStatus.Newer;
				}
			    else 
				{
					m_WebVersionStatus = WebVersionStatus.Older;
				}
			}
			else if (webVersion == WebVersionAvailable.Error)
			{
				m_WebVersionStatus = WebVersionStatus.Error;
			}
			DebugLog.Current.Write(DebugLog.EntryType.MethodExit, $"Version: {Version}, webVersion: {webVersion},  m_WebVersionStatus: {m_WebVersionStatus} ");
		} // End Check_WebVersion method
		
		/// <summary>
		/// Initialize all variables.
		/// </summary>
		void InitVars()
		{
			m_MD5 = "";
			m_NewVersion = null;
			m_WebVersionStatus = WebVersionStatus.Unknown;
		} // End initVars method		


		
		/// <summary>
		/// Get newest version on the product site
		/// </summary>
		WebVersionAvailable GetVersion()
		{
			WebVersionAvailable webVersion = WebVersionAvailable.Unknown;
			string version = "";
            
			// Create a request for the  version file
			// This version file is an ASCII text file that sits in 
			// the downloadable site.  
			try 
			{
                // The URL is the site base followed by the version file name, and the whole
                // response body is read as UTF-8 text.
                using (SdWebResponse response = SdWebRequest.GetResponse(
                    STV_SITE_DL_HTTP + ST_VIEWER_VERS, null,
                    false, SdWebHeaders))
				{
                    using (var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        version = sr.ReadToEnd();
                    }
                }

				// An empty body means no version is published and yields No. Any exception in this
				// block, including a failed request, is caught below and yields Error.
				if (version.Length > 0)
				{
					// This file contains version#, filename, and md5 checksum.
					// The format is:  3.0.5.1,BrileRoSetup.exe,MD5:43y6uhthjky56h45u35h
					string [] strSplitter = version.Split(new Char[] {','});
					// Fewer than three fields counts as malformed. Any fields after the third are
					// ignored.
					if (strSplitter.Length > 2)
					{
						string fileName = strSplitter[1];
						// The name must be a bare file name. One with a directory part differs
						// from its own Path.GetFileName, e.g. "sub\x.msi" gives "x.msi", and is
						// rejected, as are "." and "..". This keeps the later download inside
						// DLFileDir.
						if (fileName.Length == 0 ||
							fileName == "." || fileName == ".." ||
							!string.Equals(fileName, Path.GetFileName(fileName), StringComparison.Ordinal))
						{
							webVersion = WebVersionAvailable.Error;
						}
						else
						{
							m_NewVersion  = new SdVersion(SdVersion.Type.Full, strSplitter[0]);
							m_DLFilename = fileName;
							// The third field has the form label:hash, and its second
							// colon-separated piece, trimmed of spaces and the line ending,
							// becomes the expected hash. If the field has no colon, md5[1] throws
							// and the catch turns the result into Error.
							string [] md5 = strSplitter[2].Split(new Char[] {':'});
							m_MD5 = md5[1].Trim();
							webVersion = WebVersionAvailable.Yes;
						}
					}
					else
					{
						webVersion = WebVersionAvailable.Error;
					}
				}
				else
				{
					webVersion = WebVersionAvailable.No;
				}
			}
			catch 
			{
				webVersion = WebVersionAvailable.Error;
			}  
						  
			return webVersion;			
		}
		
		/// <summary>
		/// Download the new version
		/// </summary>
        public WebDownloadStatus DownLoad(BackgroundWorker bw = null)
        {
            // Resets the byte count so each download starts its progress at zero. The installer is
            // fetched from the same base URL as the version file.
            m_totalBytesRead = 0L;
            var DLfrom = STV_SITE_DL_HTTP + m_DLFilename;
            return DownLoad(DLfrom, DLFileFullName, bw);
        }
		
		
		/// <summary>
		/// Download url to specified path.
		/// </summary>
		/// <param name="url"> contains URL of the file to be downloaded. </param>
		/// <param name="toFile"> contains file name with path.</param>
		WebDownloadStatus DownLoad(string url, string toFile, BackgroundWorker bw = null)
		{
			WebDownloadStatus downloadStatus = WebDownloadStatus.Unknown;
			try 
			{
			    long totalBytes = -1L;

                using (SdWebResponse response = SdWebRequest.GetResponse(
                    url, null,
                    false, SdWebHeaders))
                {
                    using (Stream from = response.GetResponseStream())
                    using (FileStream to = CreateFileStream(toFile))
                    {
                        //  get the bytes to read and pass it to the bw in order to get the approximate percentage completed
                        try
                        {
                            // ContentLength is read under its own catch, so an unavailable length
                            // only turns off percentage reports instead of failing the download.
                            totalBytes = response.ContentLength;
                        }
                        catch
                        {
                            totalBytes = -1L;
                        }

                        int count;

                        //  download the file
                        var buffer = new byte[4096 - 1];
                        // Copies until Read returns 0 at the end of the stream, writing each chunk
                        // before adding it to the byte count.
                        while ((count = from.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            to.Write(buffer, 0, count);

                            m_totalBytesRead += count;

                            //  see if the user wants to cancel
                            if (bw != null)
                                bw.CheckForCancel();

                            // Percent is bytes read times 100 over the total, e.g. 2000 of 8000
                            // bytes gives 25. It is held to 0..100 in case the body exceeds the
                            // announced length. A total of -1 or 0 sends no percentages.
                            if (bw != null && totalBytes > 0)
                            {
                                long progress = (m_totalBytesRead * 100) / totalBytes;
                                progress = progress.Constrain(0, 100);
                                bw.ReportProgress((int)progress);
                            }
                        }
                    }
                }

                // A last cancel check and a 100% "Verifying" report, so a cancel after the final
                // chunk still stops before hashing.
                if (bw != null)
                {
                    bw.CheckForCancel();
                    bw.ReportProgress(100, "Verifying");
                }

				// The download status is the hash check's result, which is Ok only on a match.
				downloadStatus = CheckFileMD5(bw);
			}
            catch (System.Net.WebException)
            {
                var message =
                    "Error accessing the download site." + "\n" +
                    "You must be on the Alvovio internal network to access this update." + "\n" +
                    "If you are unable to reach the Alvovio internal network, please contact Alvovio Enterprise Support for further assistance.";
                
                downloadStatus = WebDownloadStatus.Error;

                // With a worker, the message is thrown so the worker's handler can show it;
                // without one, it is shown here and Error is returned.
                if (bw != null)
                    throw new Exception(message);

                SdMessageBox.Show(message);
            }
            catch (System.NotSupportedException e)
            {
                downloadStatus = WebDownloadStatus.Error;

               // NotSupportedException and UriFormatException follow the same rule: rethrown when
               // there is a worker, reported to the user when there is not.
               if (bw != null)
                    throw;

                e.ReportToUser();
            }
            catch (System.UriFormatException e)
            {
                downloadStatus = WebDownloadStatus.Error;

               if (bw != null)
                    throw;

                e.ReportToUser();
            }
            catch (System.OperationCanceledException)
            {
                //  bubble this up so that the bw can catch it
                throw;
            }
            catch (Exception)
            {
                // Any other failure, including one from CreateFileStream or CheckFileMD5, is
                // rethrown when there is a worker and returned silently as Error when there is
                // not.
                downloadStatus = WebDownloadStatus.Error;

                if (bw != null)
                    throw;
            }
				
			return downloadStatus;
		} // End downLoad method

        FileStream CreateFileStream(string toFile)
        {
            FileStream stm = null;

            try
            {
                // FileMode.Create overwrites any existing file with the same name.
                stm = new FileStream(toFile, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e)
            {
                // The failure is reported to the user here and still rethrown, so DownLoad's
                // handlers also receive it.
                e.ReportToUser();
                throw;
            }
            return stm;
        }

        WebDownloadStatus CheckFileMD5(BackgroundWorker bw = null)
        {
            WebDownloadStatus ret = WebDownloadStatus.Error;

            System.Security.Cryptography.MD5 md5 = null;
            
            // FileShare.None keeps other openers out while the file is hashed; the file is closed
            // before the hash is compared.
            using (var fs = System.IO.File.Open(DLFileFullName,
                System.IO.FileMode.Open, System.IO.FileAccess.Read,
                System.IO.FileShare.None))
            {
                md5 = MD5.Create();
                md5.ComputeHash(fs);
            }

            if (md5 != null)
            {
                var sb = new StringBuilder();

                for (int i = 0; i < md5.Hash.Length; i++)
                {
                    // Each hash byte becomes two uppercase hex digits, e.g. bytes 0x0A and 0xFF
                    // give "0AFF". The comparison ignores case, so a lowercase expected hash also
                    // matches.
                    sb.Append(md5.Hash[i].ToString("X2"));
                }

                if (sb.ToString().Equals(m_MD5, StringComparison.OrdinalIgnoreCase))
                {
                    ret = WebDownloadStatus.Ok;
                }
                else
                {
                    string message =
                        $"The downloaded file is corrupted." +
                        $"\n\nThe expected hash: '{m_MD5}'" +
                        $"\nThe actual hash: '{sb}'";
                        
                    // With a worker the mismatch is thrown, and DownLoad rethrows it; without one
                    // it is shown here and Error is returned.
                    if (bw != null)
                        throw new Exception(message);

                    SdMessageBox.Show(message);
                }
            }
            return ret;
        }

		/// <summary>
		/// GetVersion's raw outcome. CheckWebVersion turns Yes into Older or Newer by comparing
		/// versions, maps Error directly, and leaves No as Unknown.
		/// </summary>
		public enum WebVersionAvailable { Unknown, Error, Yes, No };

		public enum WebDownloadStatus { Unknown, Error, Ok };

		public enum WebVersionStatus { Unknown, Error, Older, Newer };

    }

}
