using TordeRel.Paths;

namespace TordeRel.AssetFilenames
{
  /// <summary>
  /// A filename together with its extension; Name() gives the full name.
  /// </summary>
  public abstract class AExtensionFilename
  {
    public abstract string Name();

    public abstract AFilename Filename();

    public abstract FileExtension Extension();
  }
}
