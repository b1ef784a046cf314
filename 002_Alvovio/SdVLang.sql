-- The viewer's language database SdVLang.SdDb (SQLite), made from this script:
--   python3 -c "import sqlite3; sqlite3.connect('SdVLang.SdDb').executescript(open('SdVLang.sql').read())"
-- Tables as the table classes LanguageTbl and LtTextTbl (Alvovio/src/Diag/Framework/DbLang.cs) make them.
PRAGMA page_size = 1024;
CREATE TABLE [LanguageTbl] (RowId INTEGER PRIMARY KEY AUTOINCREMENT, [Iso] TEXT, [Name] TEXT);
CREATE TABLE [LtTextTbl] (RowId INTEGER PRIMARY KEY AUTOINCREMENT, [LtId] TEXT, [Iso] TEXT, [Text] TEXT);
CREATE INDEX LtTextById ON LtTextTbl (LtId, Iso);
INSERT INTO LanguageTbl (Iso, Name) VALUES ('en', 'English'), ('de', 'Deutsch');
INSERT INTO LtTextTbl (LtId, Iso, Text) VALUES
 ('File_LT', 'en', 'File'), ('File_LT', 'de', 'Datei'),
 ('OpenReport_LT', 'en', 'Open Report...'), ('OpenReport_LT', 'de', 'Bericht öffnen...'),
 ('Exit_LT', 'en', 'Exit'), ('Exit_LT', 'de', 'Beenden'),
 ('Language_LT', 'en', 'Language'), ('Language_LT', 'de', 'Sprache'),
 ('Edit_LT', 'en', 'Edit'), ('Edit_LT', 'de', 'Bearbeiten'),
 ('View_LT', 'en', 'View'), ('View_LT', 'de', 'Ansicht'),
 ('Export_LT', 'en', 'Export'), ('Export_LT', 'de', 'Exportieren'),
 ('Help_LT', 'en', 'Help'), ('Help_LT', 'de', 'Hilfe'),
 ('Copy_LT', 'en', 'Copy'), ('Copy_LT', 'de', 'Kopieren'),
 ('OK_LT', 'en', 'OK'), ('OK_LT', 'de', 'OK'),
 ('Cancel_LT', 'en', 'Cancel'), ('Cancel_LT', 'de', 'Abbrechen'),
 ('DataViewer_LT', 'en', 'Data Viewer'), ('DataViewer_LT', 'de', 'Datenansicht'),
 ('DecryptionService_LT', 'en', 'DalreLin Decryption Service...'),
 ('EnableTechSupportFeatures_LT', 'en', 'Enable Tech Support Features...'),
 ('ShowTechSupportUnlockKey_LT', 'en', 'Tech Support Unlock Key...'),
 ('TSUnlockKeyFromSupport_LT', 'en', 'The tech support unlock key is issued by Alvovio Enterprise Support. This viewer holds no key.'),
 ('EnterTSUnlockKey_LT', 'en', 'Enter the tech support unlock key:'),
 ('TSUnlockKeyNotVerified_LT', 'en', 'The key cannot be verified. Tech support features stay disabled.'),
 ('CannotOpenReport_LT', 'en', 'Cannot open the report {1}.'),
 ('NewVersionAvailable_LT', 'en', 'A newer version of the viewer is available.'),
 ('Update_LT', 'en', 'Update...'),
 ('DoYouWantToUpdate_LT', 'en', 'Version {2} of {1} is available. Do you want to download and install it?'),
 ('DownloadAndInstall_LT', 'en', 'Download and Install'),
 ('DownloadingUpdate_LT', 'en', 'Downloading the update of {1}');
