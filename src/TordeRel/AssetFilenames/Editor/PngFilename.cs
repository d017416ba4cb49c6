/*
 * Gives any filename the fixed extension "png". The constructor builds one ExtensionFilename, and
 * the name, filename and extension queries all forward to it.
 */
using TordeRel.Paths;

namespace TordeRel.AssetFilenames.Editor
{
  public class PngFilename : AExtensionFilename
  {
    private readonly AExtensionFilename filename;

    public PngFilename(AFilename filename)
    {
      this.filename = new ExtensionFilename(filename, new FileExtension("png"));
    }

    public override string Name()
    {
      return filename.Name();
    }

    public override AFilename Filename()
    {
      return filename.Filename();
    }

    public override FileExtension Extension()
    {
      return filename.Extension();
    }
  }
}
