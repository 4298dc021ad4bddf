using System.Runtime.CompilerServices;

// Documentation
/// <summary>
/// namespace BRANELOR.RawDataFileIO
/// 
///    Classes for storing raw data and event data
///    of different type in a proprietary 
///    data file format and to read the data again without any changes.
///    
///    File writer and reader can be initialized with a recording settings 
///    similar as for example the physical parameters class for electrophysiology
///    to create the correct header.
/// </summary>
namespace Branelor.RawDataFileIO { 
   /// <summary>
   /// This empty class only carries the namespace summary above; the attribute marks it as
   /// generated, so tools that skip such types ignore it.
   /// </summary>
   [CompilerGenerated]
   class NamespaceDoc {
   }
}
