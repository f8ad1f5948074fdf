-- Database of Remember_v for a real SQL Server: the table of notes and the five stored procedures
-- that OperateMyDB calls. The login matches Properties/Resources.resx (ConnectionString).
CREATE DATABASE Remember;
GO
CREATE LOGIN remember WITH PASSWORD = 'Remember_v2', DEFAULT_DATABASE = Remember, CHECK_POLICY = OFF;
GO
USE Remember;
GO
CREATE USER remember FOR LOGIN remember;
GRANT EXECUTE TO remember;
GO
CREATE TABLE Remember (
    NumberID int IDENTITY(1,1) PRIMARY KEY,
    TextRemm nvarchar(500),
    DateITime datetime
);
GO
CREATE PROCEDURE Ins @TextRemm nvarchar(500), @DateITime datetime
AS
    INSERT INTO Remember (TextRemm, DateITime) VALUES (@TextRemm, @DateITime);
GO
CREATE PROCEDURE DelRowNum @NumberID int
AS
    DELETE FROM Remember WHERE NumberID = @NumberID;
GO
CREATE PROCEDURE [Update] @NumberID int, @TextRemm nvarchar(500), @DateITime datetime
AS
    UPDATE Remember SET TextRemm = @TextRemm, DateITime = @DateITime WHERE NumberID = @NumberID;
GO
CREATE PROCEDURE [Read]
AS
    SELECT NumberID, TextRemm, DateITime FROM Remember;
GO
CREATE PROCEDURE [Count]
AS
    SELECT COUNT(*) FROM Remember;
GO
