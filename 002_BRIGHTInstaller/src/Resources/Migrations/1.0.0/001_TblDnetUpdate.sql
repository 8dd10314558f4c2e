-- One row per update started by the UpdateChecker (001): Progress 1 Initialized, 2 Started, 3 Completed, 4 Failed.
IF OBJECT_ID(N'dbo.TblDnetUpdate', N'U') IS NULL
BEGIN
    CREATE TABLE dbo.TblDnetUpdate (
        DnetUpdateId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_DnetUpdateId PRIMARY KEY,
        BrightProductNumber INT NOT NULL,
        Progress INT NOT NULL,
        [Version] NVARCHAR(50) NULL,
        InitializedDateTime DATETIME NOT NULL CONSTRAINT DF_DnetUpdate_InitializedDateTime DEFAULT GETDATE(),
        InitializedUserName NVARCHAR(256) NOT NULL,
        CompletedDateTime DATETIME NULL
    );
END
