-- The last migration folder the installer ran, per product (brightCode).
IF OBJECT_ID(N'dbo.TblDnetMigration', N'U') IS NULL
BEGIN
    CREATE TABLE dbo.TblDnetMigration (
        BrightProductNumber INT NOT NULL CONSTRAINT PK_DnetMigration PRIMARY KEY,
        LastMigration NVARCHAR(50) NOT NULL,
        MigrationDateTime DATETIME NOT NULL CONSTRAINT DF_DnetMigration_MigrationDateTime DEFAULT GETDATE()
    );
END
