/// <summary>
/// The who-dunnit picker: its items take the matching ink choice as the arcade screen's do.
/// </summary>
public class WhoDunnitScreen : ArcadeScreen
{
}
