using System;
using BRIGHT.Shared.Abstractions.License;

namespace BRIGHT.Shared.Implementation.License;

/// <summary>
/// Aan app: licentienummers die aangeleverd kunnen worden
/// 
/// CREATE TABLE TblLicentieModule (
/// 
///     LicentieModuleId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_LicentieModuleId PRIMARY KEY,
/// 
///     Nummer INT NULL,
///     Omschrijving NVARCHAR(50) NULL,
///     ActiefJN BIT NULL CONSTRAINT DF_LicentieModule_ActiefJN DEFAULT 0,
///     DatumVanaf DATETIME NULL CONSTRAINT DF_LicentieModule_DatumVanaf DEFAULT GETDATE(),
///     DatumTotEnMet DATE NULL,
///     Stuks INT NULL
///     
/// );
/// </summary>
public class LicenseModule : ILicenseModule
{
    /// <summary>
    /// Property names must match the column aliases in LicenseRepository's query, or Dapper leaves
    /// them unset.
    /// </summary>
    public int LicenseModuleId { get; set; }

    public int? Number { get; set; }

    public string? Description { get; set; }

    public bool? ActiveYN { get; set; }

    public DateTime? DateFrom { get; set; }

    public DateTime? DateUntil { get; set; }

    public int? Amount { get; set; }
}
