public enum CamMode
{
	fix,
	free
}

public enum CameraTargetType
{
	menu,
	start
}

public enum CamType
{
	map,
	orbit
}

public enum Direction
{
	up,
	down,
	left,
	right
}

/// <summary>
/// The font that FontManager.GetFont gives; undef leaves a text's font as it is.
/// </summary>
public enum FontType
{
	undef,
	std,
	bold,
	counter,
	button
}

public enum EditorPlattform
{
	android,
	ios
}
