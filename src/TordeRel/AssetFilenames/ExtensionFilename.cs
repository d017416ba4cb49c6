using TordeRel.Paths;

namespace TordeRel.AssetFilenames
{
  /// <summary>
  /// Joins a filename and an extension with a dot, e.g. "icon" and "png" give "icon.png".
  /// </summary>
  public class ExtensionFilename : AExtensionFilename
  {
    private readonly AFilename filename;
    private readonly FileExtension extension;

    public ExtensionFilename(AFilename filename, FileExtension extension)
    {
      this.filename = filename;
      this.extension = extension;
    }

    public override string Name()
    {
      return filename.Name() + "." + extension.Name();
    }

    public override AFilename Filename()
    {
      return filename;
    }

    public override FileExtension Extension()
    {
      return extension;
    }
  }
}
