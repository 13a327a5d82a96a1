-- Sales, a user database of the SQL Server stand-in (sqlserver.py), for ad-hoc queries.
CREATE TABLE sysfiles (fileid smallint, groupid smallint, size int, maxsize int, growth int, name sysname, filename nvarchar(260));
INSERT INTO sysfiles VALUES
 (1, 1, 2560, 12800, 640, 'Sales', 'C:\MSSQL\DATA\Sales.mdf'),
 (2, 0, 768, -1, 128, 'Sales_log', 'C:\MSSQL\DATA\Sales_log.ldf');
CREATE TABLE Orders (id int PRIMARY KEY, customer nvarchar(100), amount float, order_date datetime, url nvarchar(200));
INSERT INTO Orders VALUES
 (1, 'Contoso', 120.5, '2024-06-01 09:15:00', 'http://example.com/orders/1'),
 (2, 'Fabrikam', 75, '2024-06-03 14:02:30', 'http://example.com/orders/2'),
 (3, 'Northwind', 310.25, '2024-06-05 11:40:00', 'http://example.com/orders/3'),
 (4, 'Contoso', 42, '2024-06-08 16:20:10', NULL),
 (5, 'Tailspin', 999.99, '2024-06-10 08:05:45', 'http://example.com/orders/5');
