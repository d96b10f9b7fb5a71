/// <summary>
/// Declares enumerations for single axes and axis pairs, byte order, file browser modes, heightmap
/// sources and interaction tools.
/// </summary>
public enum Axis
{
    None,
    X,
    Y,
    Z,
    Free,
    XY,
    XZ,
    YZ
}

public enum ByteOrder
{
    PC,
    Mac
}

public enum FileBrowserType
{
    File,
    Directory,
    SaveFile
}

public enum HeightmapStyle
{
    None,
    Texture,
    Render
}

public enum InteractTool
{
    Select,
    Move,
    Rotate,
    Scale,
    ScaleBounds
}
