using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Has no effect: Resolve yields nothing and it lists no keywords. It only supplies its description
/// text.
/// </summary>
public class StickerEffect_Trash : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_TRASH");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] {};
    }

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        yield break;
    }
}
