/// <summary>
/// The stage's temporary background ("tempbg"). It loads like any stage image; Show puts it on
/// screen at once.
/// </summary>
public class StageShowTempEnvironment : StageShowImage
{
    public void Show()
    {
        gameObject.SetActive(true);
        _canvasGroup.alpha = 1;
    }
}
