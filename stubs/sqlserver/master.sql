-- master catalog of the SQL Server stand-in (sqlserver.py): the catalogs it serves.
CREATE TABLE sysdatabases (name sysname, dbid smallint);
INSERT INTO sysdatabases VALUES ('master', 1), ('msdb', 4), ('Sales', 5);
CREATE TABLE sysfiles (fileid smallint, groupid smallint, size int, maxsize int, growth int, name sysname, filename nvarchar(260));
INSERT INTO sysfiles VALUES
 (1, 1, 512, -1, 128, 'master', 'C:\MSSQL\DATA\master.mdf'),
 (2, 0, 96, -1, 64, 'mastlog', 'C:\MSSQL\DATA\mastlog.ldf');
