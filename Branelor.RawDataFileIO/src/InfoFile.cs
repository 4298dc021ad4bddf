namespace Branelor.RawDataFileIO { 
   /// <summary>
   /// Class for holding information about the selected file before it is opened.
   /// </summary>
   public class InfoFile {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="magic">Magic string of the opened file</param>
      /// <param name="version">Version of the opened file</param>
      public InfoFile(string magic, int version) {
         // Store values
         Magic = magic;
         // The version is stored as given, without any range check here.
         Version = version;
      }

      /// <summary>
      /// Gets/sets the magic string of the opened file.
      /// </summary>
      public string Magic {
         // The setter is private, so Magic is fixed once the constructor has run.
         private set;
         get;
      }

      /// <summary>
      /// Gets/sets the version of the opened file.
      /// </summary>
         public int Version {
         // The setter is private, so Version cannot change after GetFileInfo builds the object.
         private set;
         get;
      }
   }
}
