// Stand-in for Unity's UI (UnityEngine.UI): the graphics that src/ switches, tints and masks.
namespace UnityEngine.UI;

public class Image : Behaviour
{
    public Sprite sprite { get; set; }
    public Sprite overrideSprite { get; set; }
    public Color color { get; set; } = new(1, 1, 1);

    // The stand-in draws nothing, so the fade ends at once
    public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
        color = new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : color.a);
}

public class Mask : Behaviour
{
    public bool showMaskGraphic { get; set; } = true;
}

public class RectMask2D : Behaviour;
