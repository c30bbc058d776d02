using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
/// <summary>
/// Description of Flattenable.
/// </summary>
public interface IFlattenable
{
  //// items requied to encode
  int  BytesRequired { get;}
  
  //// Encode and decode
  Bytes  Encode     ();
  
  /// <summary>
  /// Returns false when the bytes cannot be decoded.
  /// </summary>
  bool   Decode      (Bytes bytes);
  
  //// Read and write
  void   WriteTo     (BinaryWriter writer);
  
  /// <summary>
  /// Returns false when a read fails.
  /// </summary>
  bool   ReadFrom    (BinaryReader reader);
}

//-------------------------------------------------------
// Interface to generic flatteners
//

/// <summary>
/// Untyped base of IFlattener&lt;Item&gt;, so flatteners of all types can be kept in one table.
/// </summary>
public interface IFlattenerBase
{
}

public interface IFlattener<Item> : IFlattenerBase
{
    int    ItemSize  (Item item);
    
    void   WriteItem (BinaryWriter writer, Item item);
    /// <summary>
    /// The item is passed by ref so a struct item can be filled in place.
    /// </summary>
    bool   ReadItem  (BinaryReader reader, ref Item item); 
}

}
