using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BRIGHT.Shared.UI.ViewModels.Settings
{
   /// <summary>
   /// The fields of the connection form. Server, Username and Password are always required,
   /// Database only while IsDatabaseRequired is set.
   /// </summary>
   public partial class DatabaseConnectionForm : ObservableValidator
   {
      [ObservableProperty]
      [NotifyDataErrorInfo]
      [Required]
      private string server = string.Empty;

      [ObservableProperty]
      [NotifyDataErrorInfo]
      [Required]
      private string username = string.Empty;

      [ObservableProperty]
      [NotifyDataErrorInfo]
      [Required]
      private string password = string.Empty;

      [ObservableProperty]
      [NotifyDataErrorInfo]
      [CustomValidation(typeof(DatabaseConnectionForm), nameof(ValidateDatabase))]
      private string? database = string.Empty;

      [ObservableProperty]
      private bool isDatabaseRequired = true;

      public void Validate()
      {
         ValidateAllProperties();
      }

      public static ValidationResult? ValidateDatabase(string? database, ValidationContext context)
      {
         return context.ObjectInstance is DatabaseConnectionForm { IsDatabaseRequired: true } && string.IsNullOrWhiteSpace(database)
            ? new ValidationResult("The Database field is required.", [nameof(Database)])
            : ValidationResult.Success;
      }

      partial void OnIsDatabaseRequiredChanged(bool value)
      {
         // A Database error shown while it was required goes once it is no longer needed.
         if (!value)
         {
            ClearErrors(nameof(Database));
         }
      }
   }
}
