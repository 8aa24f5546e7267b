/// <summary>
/// The layer that SceneInput's raycasts look for clickable objects on.
/// </summary>
public static class ClickableManager
{
	public const int layerClickable = 8;
}
