namespace Calriro.Properties;

/// <summary>
/// The program's images. The button art is missing, so every image is the one blank placeholder
/// (Blank.ico, embedded).
/// </summary>
internal static class Resources
{
    private static readonly Icon s_blank = new(typeof(Resources).Assembly.GetManifestResourceStream("Calriro.Properties.Blank.ico")!);

    private static readonly Bitmap s_image = s_blank.ToBitmap();

    public static Icon AppIcon => s_blank;

    public static Bitmap AddGroup => s_image;
    public static Bitmap AddGroupHover => s_image;
    public static Bitmap ClearAll => s_image;
    public static Bitmap Config => s_image;
    public static Bitmap ConfigHover => s_image;
    public static Bitmap Copy => s_image;
    public static Bitmap Delete => s_image;
    public static Bitmap DeleteRows => s_image;
    public static Bitmap Download => s_image;
    public static Bitmap Driver => s_image;
    public static Bitmap FlipHorizontal => s_image;
    public static Bitmap FlipVertical => s_image;
    public static Bitmap Goto => s_image;
    public static Bitmap HardwareInfo => s_image;
    public static Bitmap HardwareInfoHover => s_image;
    public static Bitmap Info => s_image;
    public static Bitmap InfoHover => s_image;
    public static Bitmap Input => s_image;
    public static Bitmap InsertEffect => s_image;
    public static Bitmap Invert => s_image;
    public static Bitmap LibAddFolder => s_image;
    public static Bitmap LibClear => s_image;
    public static Bitmap LibImport => s_image;
    public static Bitmap LibRemove => s_image;
    public static Bitmap Merge => s_image;
    public static Bitmap MoveDown => s_image;
    public static Bitmap MoveUp => s_image;
    public static Bitmap New => s_image;
    public static Bitmap NewHover => s_image;
    public static Bitmap Open => s_image;
    public static Bitmap OpenHover => s_image;
    public static Bitmap OpenSmall => s_image;
    public static Bitmap Paste => s_image;
    public static Bitmap Play => s_image;
    public static Bitmap PlayHover => s_image;
    public static Bitmap PlaySmall => s_image;
    public static Bitmap ReadOut => s_image;
    public static Bitmap ReadOutHover => s_image;
    public static Bitmap Rotate => s_image;
    public static Bitmap Save => s_image;
    public static Bitmap SaveHover => s_image;
    public static Bitmap SaveSmall => s_image;
    public static Bitmap Settings => s_image;
    public static Bitmap SettingsHover => s_image;
    public static Bitmap Unmerge => s_image;
}
