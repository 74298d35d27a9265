namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;


/// <summary>
/// The ExportErrorInfo class
/// </summary>
public class ExportErrorInfo
{
   /// <summary>
   /// Gets or sets the export type that failed
   /// </summary>
   public string Type { get; set; } = String.Empty;

   /// <summary>
   /// Gets or sets the human readable message for the user
   /// </summary>
   public string UserMessage { get; set; } = String.Empty;

   /// <summary>
   /// Gets or sets the exception details (may be null)
   /// </summary>            
   public object Details { get; set; }

   /// <summary>
   /// Gets or sets the dossier ID being exported
   /// </summary>  
   public int DossierId { get; set; }

   /// <summary>
   /// Gets or sets the file name of the export that failed
   /// </summary>
   public string FileName { get; set; } = String.Empty;
}
