-- msdb of the SQL Server stand-in (sqlserver.py): Agent jobs and backups. Outcome/status: 0 failed,
-- 1 succeeded, 3 canceled; freq_type: 1 once, 4 daily, 8 weekly, 16 monthly; job 4 has no schedule.
-- job_id is written as 1..5 and made a GUID at the end.
CREATE TABLE sysjobs (job_id uniqueidentifier, name sysname, description nvarchar(512), enabled tinyint);
INSERT INTO sysjobs VALUES
 (1, 'Backup Sales', 'Full backup of Sales', 1),
 (2, 'Backup msdb', 'Full backup of msdb', 1),
 (3, 'Index Rebuild', 'Rebuilds indexes', 1),
 (4, 'Cleanup History', 'Deletes old history', 0),
 (5, 'Nightly ETL', NULL, 1);
CREATE TABLE sysjobservers (job_id uniqueidentifier, last_run_outcome tinyint, last_run_date int,
 last_run_time int, last_run_duration int, last_outcome_message nvarchar(4000));
INSERT INTO sysjobservers VALUES
 (1, 1, 20240610, 10000, 112, 'The job succeeded.'),
 (2, 0, 20240609, 13000, 5, 'The job failed. Step 1 (Backup) failed.'),
 (3, 3, 20240601, 30000, 10502, 'The job was stopped by User sa.'),
 (4, 1, 20240520, 40000, 30, 'The job succeeded.'),
 (5, 0, 20240610, 20000, 1545, 'The job failed. Step 2 (Load) failed.');
CREATE TABLE sysschedules (schedule_id int, name sysname, freq_type int);
INSERT INTO sysschedules VALUES (1, 'Daily', 4), (2, 'Sundays', 8), (3, 'Monthly', 16), (4, 'Once', 1), (5, 'Nightly', 4);
CREATE TABLE sysjobschedules (schedule_id int, job_id uniqueidentifier);
INSERT INTO sysjobschedules VALUES (1, 1), (2, 2), (3, 3), (4, 5), (5, 5);
CREATE TABLE sysjobsteps (job_id uniqueidentifier, step_id int, step_name sysname, command [nvarchar(max)]);
INSERT INTO sysjobsteps VALUES
 (1, 1, 'Backup', 'BACKUP DATABASE Sales TO DISK = ''C:\Backup\Sales.bak'''),
 (2, 1, 'Backup', 'BACKUP DATABASE msdb TO DISK = ''C:\Backup\msdb.bak'''),
 (3, 1, 'Rebuild', 'ALTER INDEX ALL ON dbo.Orders REBUILD'),
 (4, 1, 'Delete', 'EXEC sp_delete_backuphistory ''20240101'''),
 (5, 1, 'Extract', 'EXEC Sales.dbo.Extract'),
 (5, 2, 'Load', 'EXEC Sales.dbo.Load');
CREATE TABLE sysjobhistory (instance_id int, job_id uniqueidentifier, step_id int, step_name sysname,
 run_status int, run_date int, run_time int, run_duration int, message nvarchar(4000));
INSERT INTO sysjobhistory VALUES
 (1, 1, 0, '(Job outcome)', 1, 20240608, 10000, 105, 'The job succeeded.'),
 (2, 1, 0, '(Job outcome)', 0, 20240609, 10000, 3, 'The job failed.'),
 (3, 1, 1, 'Backup', 1, 20240610, 10000, 112, 'Step done.'),
 (4, 1, 0, '(Job outcome)', 1, 20240610, 10000, 112, 'The job succeeded.'),
 (5, 2, 0, '(Job outcome)', 1, 20240602, 13000, 4, 'The job succeeded.'),
 (6, 2, 0, '(Job outcome)', 0, 20240609, 13000, 5, 'The job failed.'),
 (7, 3, 0, '(Job outcome)', 1, 20240501, 30000, 9844, 'The job succeeded.'),
 (8, 3, 0, '(Job outcome)', 3, 20240601, 30000, 10502, 'The job was stopped.'),
 (9, 4, 0, '(Job outcome)', 0, 20240513, 40000, 12, 'The job failed.'),
 (10, 4, 0, '(Job outcome)', 1, 20240520, 40000, 30, 'The job succeeded.'),
 (11, 5, 0, '(Job outcome)', 1, 20240609, 20000, 1410, 'The job succeeded.'),
 (12, 5, 1, 'Extract', 1, 20240610, 20000, 620, 'Step done.'),
 (13, 5, 0, '(Job outcome)', 0, 20240610, 20000, 1545, 'The job failed.');
CREATE TABLE backupset (backup_set_id int, database_name nvarchar(128), type char(1), backup_finish_date datetime);
INSERT INTO backupset VALUES (1, 'msdb', 'D', '2024-06-02 01:30:04'), (2, 'Sales', 'D', '2024-06-08 01:01:45'),
 (3, 'msdb', 'D', '2024-06-09 01:30:05'), (4, 'Sales', 'L', '2024-06-09 13:00:02'), (5, 'Sales', 'I', '2024-06-10 01:01:52');
CREATE TABLE sysfiles (fileid smallint, groupid smallint, size int, maxsize int, growth int, name sysname, filename nvarchar(260));
INSERT INTO sysfiles VALUES (1, 1, 1800, -1, 128, 'MSDBData', 'C:\MSSQL\DATA\MSDBData.mdf'),
 (2, 0, 640, -1, 64, 'MSDBLog', 'C:\MSSQL\DATA\MSDBLog.ldf');
UPDATE sysjobs SET job_id = printf('a0000000-0000-4000-8000-%012d', job_id);
UPDATE sysjobservers SET job_id = printf('a0000000-0000-4000-8000-%012d', job_id);
UPDATE sysjobschedules SET job_id = printf('a0000000-0000-4000-8000-%012d', job_id);
UPDATE sysjobsteps SET job_id = printf('a0000000-0000-4000-8000-%012d', job_id);
UPDATE sysjobhistory SET job_id = printf('a0000000-0000-4000-8000-%012d', job_id);
