namespace TordeRel.AssetFilenames
{
  /// <summary>
  /// A file's name without its extension.
  /// </summary>
  public abstract class AFilename
  {
    public abstract string Name();
  }
}
