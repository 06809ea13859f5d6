-- A small old-client database for the SQL CE stand-in: sqlite3 old.sdf < sample-source.sql
-- Declared types are those Mono.Data.Sqlite maps (INT, BIGINT, BIT, DATETIME, UNIQUEIDENTIFIER, NVARCHAR, NTEXT).
-- Timelines: TimelineEntity.Name tells the kind (Applications, Documents, ComputerUsage); only SourceType 'ServerTags' is read.
-- Keys of the document base folders are md5(DocumentTypes.WebSite = 'WebSite') and md5(DocumentTypes.File = 'File');
-- the computer-usage group keys are the md5 hashes of ComputerUsageKeys (lower-case hex of the UTF-8 text).

CREATE TABLE DatabaseSettingsEntity (Id INT NOT NULL, ValueJson NTEXT);
INSERT INTO DatabaseSettingsEntity VALUES (1, '{"databaseId":"5b1e6f0a-3c1d-4c7e-9a51-2f0d9e7b8c41","instanceName":"Workstation","isDefaultInstanceName":true,"ServerUrl":"http://server.example:8080/","IsServerEnabled":false,"Values":{"Theme":"Dark","Language":"en"}}');

CREATE TABLE TimelineEntity (Id INT NOT NULL, CreatedAt DATETIME NOT NULL, FolderKey NVARCHAR NOT NULL, Name NVARCHAR NOT NULL, SourceType NVARCHAR NOT NULL, RootFolderId INT);
INSERT INTO TimelineEntity VALUES
 (1, '2020-01-06 08:00:00', 'applications', 'Applications', 'ServerTags', 1),
 (2, '2020-01-06 08:00:00', 'documents', 'Documents', 'ServerTags', 1),
 (3, '2020-01-06 08:00:00', 'computer-usage', 'ComputerUsage', 'ServerTags', 1),
 (4, '2020-01-07 09:00:00', 'shared', 'Shared', 'Remote', NULL);

CREATE TABLE FolderEntity (Id INT NOT NULL, CreatedAt DATETIME NOT NULL, FolderTypeId INT NOT NULL, Key NVARCHAR NOT NULL, ParentKey NVARCHAR, Name NVARCHAR NOT NULL, InternalIsDeleted BIT NOT NULL);
INSERT INTO FolderEntity VALUES
 (1, '2020-01-06 08:00:00', 0, 'root', NULL, 'Root', 0),
 (2, '2020-01-06 08:00:00', 1, 'applications', 'root', 'Applications', 0),
 (3, '2020-01-06 08:00:00', 1, 'documents', 'root', 'Documents', 0),
 (4, '2020-01-06 08:00:00', 2, 'dc5da63737a978626bbbd52d79fad1a2', 'documents', 'Web sites', 0),
 (5, '2020-01-06 08:00:00', 2, '0b27918290ff5323bea1e3b78a9cf04e', 'documents', 'Files', 0),
 (6, '2020-01-06 08:00:00', 2, 'office', 'applications', 'Office', 0),
 (7, '2020-01-06 08:00:00', 1, 'computer-usage', 'root', 'Computer usage', 0);

CREATE TABLE GroupListEntity (Id INT NOT NULL, Name NVARCHAR NOT NULL, JsonProperties NTEXT);
INSERT INTO GroupListEntity VALUES (1, 'Applications', '{"Color":"#3366CC"}'), (2, 'Documents', NULL), (3, 'Computer usage', NULL);

CREATE TABLE GroupEntity (Id INT NOT NULL, GroupListId INT NOT NULL, CreatedAt DATETIME NOT NULL, Name NVARCHAR NOT NULL, SearchKeyword NVARCHAR NOT NULL, SearchTypeId INT NOT NULL, Key NVARCHAR, FolderId INT);
INSERT INTO GroupEntity VALUES
 (1, 1, '2020-01-06 08:00:00', 'Word', 'winword', 1, 'winword', 6),
 (2, 1, '2020-01-06 08:00:00', 'Excel', 'excel', 1, 'excel', 6),
 (3, 1, '2020-01-06 08:00:00', 'Browser', 'firefox', 1, 'firefox', NULL),
 (4, 2, '2020-01-06 08:00:00', 'example.com', 'example.com', 2, 'example.com', 4),
 (5, 2, '2020-01-06 08:00:00', 'report.docx', 'report.docx', 2, 'report.docx', 5),
 (6, 3, '2020-01-06 08:00:00', 'Active', 'Active', 3, '3007ca130d814274fbbb05e38bceb52d', 7),
 (7, 3, '2020-01-06 08:00:00', 'Away', 'Away', 3, 'fe3018ed18c697203caad563bcba2c38', 7),
 (8, 3, '2020-01-06 08:00:00', 'Session locked', 'SessionLocked', 3, '88dafae23a39fd0fc2f4543964747895', 7),
 (9, 3, '2020-01-06 08:00:00', 'Power off', 'PowerOff', 3, '0ff4bafa0edcc29954dbfff650a42128', 7);

-- Activity 5 points at group 99, which does not exist.
CREATE TABLE ActivityEntity (Id BIGINT NOT NULL, TimelineId BIGINT NOT NULL, ActivityGroupId BIGINT NOT NULL, IsDeleted BIT NOT NULL, StartLocalTime DATETIME NOT NULL, EndLocalTime DATETIME NOT NULL, HasId BIT NOT NULL, Guid UNIQUEIDENTIFIER NOT NULL, Title NVARCHAR NOT NULL, Tooltip NVARCHAR NOT NULL, Properties NTEXT NOT NULL);
INSERT INTO ActivityEntity VALUES
 (1, 1, 1, 0, '2020-01-06 09:00:00', '2020-01-06 09:30:00', 1, '0b1c2d3e-0000-4000-8000-000000000001', 'Spec.docx - Word', 'Spec.docx', ''),
 (2, 1, 1, 0, '2020-01-06 09:30:00', '2020-01-06 10:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000002', 'Plan.docx - Word', 'Plan.docx', ''),
 (3, 1, 2, 0, '2020-01-06 10:00:00', '2020-01-06 10:45:00', 1, '0b1c2d3e-0000-4000-8000-000000000003', 'Budget.xlsx - Excel', 'Budget.xlsx', ''),
 (4, 1, 3, 0, '2020-01-06 10:45:00', '2020-01-06 11:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000004', 'Example Domain', 'https://example.com/', ''),
 (5, 1, 99, 0, '2020-01-06 11:00:00', '2020-01-06 11:10:00', 0, '0b1c2d3e-0000-4000-8000-000000000005', 'Unknown', 'Unknown', ''),
 (6, 2, 4, 0, '2020-01-06 10:45:00', '2020-01-06 11:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000006', 'example.com', 'https://example.com/', ''),
 (7, 2, 5, 0, '2020-01-06 09:00:00', '2020-01-06 09:30:00', 1, '0b1c2d3e-0000-4000-8000-000000000007', 'report.docx', 'C:\Reports\report.docx', ''),
 (8, 2, 4, 0, '2020-01-06 12:00:00', '2020-01-06 12:05:00', 1, '0b1c2d3e-0000-4000-8000-000000000008', 'example.com', 'https://example.com/about', ''),
 (9, 3, 6, 0, '2020-01-06 08:00:00', '2020-01-06 12:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000009', 'Active', 'Active', ''),
 (10, 3, 7, 0, '2020-01-06 12:00:00', '2020-01-06 13:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000010', 'Away', 'Away', ''),
 (11, 3, 6, 0, '2020-01-06 13:00:00', '2020-01-06 17:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000011', 'Active', 'Active', ''),
 (12, 3, 9, 0, '2020-01-06 17:00:00', '2020-01-07 08:00:00', 1, '0b1c2d3e-0000-4000-8000-000000000012', 'Power off', 'Power off', '');

CREATE TABLE StatisticsGroupEntity (Id INT NOT NULL, TimelineId INT NOT NULL, Day DATETIME NOT NULL, GroupListId INT NOT NULL, GroupId INT NOT NULL, DurationTicks BIGINT NOT NULL);
INSERT INTO StatisticsGroupEntity VALUES
 (1, 1, '2020-01-06 00:00:00', 1, 1, 36000000000),
 (2, 1, '2020-01-06 00:00:00', 1, 2, 27000000000),
 (3, 2, '2020-01-06 00:00:00', 2, 4, 12000000000);

-- Timeline 4 is not migrated, so the last timesheet keeps no timeline.
CREATE TABLE TimeSheetEntity (Id INT NOT NULL, Day DATETIME NOT NULL, PersonId NVARCHAR NOT NULL, StartTime DATETIME, EndTime DATETIME, TimelineId INT, Value NVARCHAR, Comment NVARCHAR, CommentChangedAt DATETIME);
INSERT INTO TimeSheetEntity VALUES
 (1, '2020-01-06 00:00:00', 'alice', '2020-01-06 09:00:00', '2020-01-06 17:00:00', 1, '8:00', 'Spec review', '2020-01-06 17:05:00'),
 (2, '2020-01-07 00:00:00', 'alice', NULL, NULL, NULL, NULL, NULL, NULL),
 (3, '2020-01-08 00:00:00', 'bob', '2020-01-08 08:30:00', '2020-01-08 12:00:00', 4, '3:30', NULL, NULL);

CREATE TABLE TagShortcutEntity (Id INT NOT NULL, CreatedAt DATETIME NOT NULL, CreatedBy NVARCHAR NOT NULL, UpdatedAt DATETIME NOT NULL, UpdatedBy NVARCHAR NOT NULL, Key NVARCHAR NOT NULL, Tag NVARCHAR NOT NULL, Uid NVARCHAR NOT NULL, Properties NTEXT NOT NULL, Description NVARCHAR NOT NULL, Keys NVARCHAR NOT NULL, IsKeyUsed BIT NOT NULL, InternalIsDeleted BIT NOT NULL);
INSERT INTO TagShortcutEntity VALUES
 (1, '2020-01-02 10:00:00', 'alice', '2020-01-03 10:00:00', 'alice', 'P', 'Project A, Design', 'c4f1a9e2', '{}', 'Design work', 'Ctrl+Alt+P', 1, 0),
 (2, '2020-01-02 10:05:00', 'alice', '2020-01-02 10:05:00', 'alice', 'M', 'Meetings', '7d3e0b51', '{}', 'Meetings', 'Ctrl+Alt+M', 1, 0);

CREATE TABLE PinnedTagsDocumentEntity (Id INT NOT NULL, Json NTEXT);
INSERT INTO PinnedTagsDocumentEntity VALUES (1, '{"PinnedTags":[{"Tags":["Project A","Design"],"Notes":""},{"Tags":["Meetings"],"Notes":"weekly"}]}');

CREATE TABLE PersistentTimelineDocumentEntity (Name NVARCHAR NOT NULL, ValueJson NTEXT);
INSERT INTO PersistentTimelineDocumentEntity VALUES
 ('TimelineTagController', '{"LastTags":["Project A","Design"],"LastNotes":"mockups"}'),
 ('StopwatchTagController', '{"LastTags":["Support"],"LastNotes":""}'),
 ('TimerTagController', '{"LastTimerDurationList":[{"Key":"Short","Value":"00:25:00"},{"Key":"Long","Value":"01:00:00"}]}');

CREATE TABLE [Setting] (Name NVARCHAR NOT NULL, Description NTEXT);
INSERT INTO [Setting] VALUES
 ('LastPomodoroTag', '{"LastWorkTags":["Project A"],"LastWorkNotes":"focus","LastBreakTags":["Break"],"LastBreakNotes":""}'),
 ('RecentSearches', '{"Searches":["invoice","report"]}'),
 ('QuickBooksExport', '{"CompanyFile":"C:\\Books\\company.qbw","ExportNotes":true}');

CREATE TABLE [_zzzSequence] (SequenceName NVARCHAR NOT NULL, Value INT);
INSERT INTO [_zzzSequence] VALUES ('timeline2', 42);

-- Neither password decrypts here: one is NULL, the other is not a protected string.
CREATE TABLE [Server] (ServerId NVARCHAR NOT NULL, ServerName NVARCHAR, Url NVARCHAR NOT NULL, Username NVARCHAR NOT NULL, EncryptedPassword NVARCHAR, IsDefault BIT NOT NULL, RemoveTravelTags BIT NOT NULL, IsManicCentralServer BIT NOT NULL, TimelineListOkOn DATETIME, TimelineListRequestedOn DATETIME);
INSERT INTO [Server] VALUES
 ('1', 'Main', 'http://server.example:8080/', 'alice', NULL, 1, 0, 0, '2020-02-01 10:00:00', '2020-02-01 09:59:00'),
 ('2', 'Backup', 'http://backup.example:8080/', 'alice', 'bm90IHByb3RlY3RlZA==', 0, 0, 0, NULL, NULL);

-- Instance 1 (server tags) has an ApiVersion other than the target's and is dropped; 2 is the invoicing plugin; 3 passes as it is.
CREATE TABLE TagSourceInstanceDocumentModel (Id INT NOT NULL, Document NTEXT NOT NULL);
INSERT INTO TagSourceInstanceDocumentModel VALUES
 (1, '{"ServiceProviderId":"ServerTags","Name":"Server tags","StartingTags":[],"IsApprovedTagSource":true,"SerializedSettings":"{\"ServerId\":1,\"ApiVersion\":\"1\"}"}'),
 (2, '{"ServiceProviderId":"FreshBooks","Name":"Invoicing","StartingTags":["Billable"],"IsApprovedTagSource":false,"SerializedSettings":"{\"FreshBooksOAuthCredentials\":{\"AccessToken\":\"token-1\",\"RefreshToken\":\"refresh-1\"},\"ProjectModelItems\":[{\"ProjectId\":\"p-1\",\"Name\":\"Website\"}],\"LastWorkUpdateFrom\":\"2020-01-01T00:00:00\",\"LastWorkUpdateTo\":null,\"EnableRounding\":true,\"NeverRoundToZero\":true,\"RoundingPrecisionInMinutes\":15,\"RoundingOption\":1,\"GroupByOption\":0}"}'),
 (3, '{"ServiceProviderId":"Calendar","Name":"Calendar","StartingTags":[],"IsApprovedTagSource":true,"SerializedSettings":"{\"Url\":\"https://calendar.example/feed.ics\"}"}');

CREATE TABLE [TagSourceInstanceCache] (Id NVARCHAR NOT NULL, TagSourceInstanceId NVARCHAR NOT NULL, AdditionalDataJson NTEXT, AdditionalData2Json NTEXT);
INSERT INTO [TagSourceInstanceCache] VALUES
 ('c1', '1', '[{"Tags":["Server project"],"Notes":""}]', NULL),
 ('c2', '2', '[{"Tags":["Website","Billable"],"Notes":"design"},{"Tags":["Website"],"Notes":""}]', NULL),
 ('c3', '3', '[{"Tags":["Meetings"],"Notes":"weekly"}]', NULL);

CREATE TABLE [FreshBooksDailyTimeEntryPerProjectDocument] (Id NVARCHAR NOT NULL, DailyTimeEntryDateUniqueIdentifier NVARCHAR NOT NULL, Document NTEXT, Modified DATETIME NOT NULL, Date NVARCHAR, ProjectId NVARCHAR);
INSERT INTO [FreshBooksDailyTimeEntryPerProjectDocument] VALUES
 ('f1', '2020-01-06_p-1', '{"PluginOwnedTimeEntryIds":["te-1","te-2"]}', '2020-01-06 18:00:00', '2020-01-06', 'p-1'),
 ('f2', '2020-01-07_p-1', '{"PluginOwnedTimeEntryIds":["te-3"]}', '2020-01-07 18:00:00', '2020-01-07', 'p-1');
