/// <summary>
/// The library map picker: its items take the matching ink choice as the arcade screen's do.
/// </summary>
public class LibraryMapScreen : ArcadeScreen
{
}
