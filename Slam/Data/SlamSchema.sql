-- SLAM's own tables on SQL Server: the schema and the two log tables, their columns in the order
-- that DefaultLog writes them.
CREATE SCHEMA [SLAM]
GO
CREATE TABLE [SLAM].[EventLog] (
    [EventDate] datetime NOT NULL,
    [EventType] nvarchar(50) NOT NULL,
    [TypeName] nvarchar(255) NOT NULL,
    [Message] nvarchar(max) NULL
)
GO
CREATE TABLE [SLAM].[MessageLog] (
    [MessageDate] datetime NOT NULL,
    [Severity] nvarchar(50) NOT NULL,
    [Message] nvarchar(max) NULL
)
GO
