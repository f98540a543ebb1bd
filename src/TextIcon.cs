/*
 * Builds BBCode image tags for inline icons in Godot rich text. Each named helper passes one
 * texture path to Icon. Icon scales the requested size by the player's text-size setting and
 * floors the result. ReplaceImageSize rewrites the size in image tags that are already in a
 * string.
 */
using System.Text.RegularExpressions;
using Godot;

public static class TextIcon
{
    /// <summary>
    /// This is the unscaled size each helper uses when no size is passed, and the multiplier is
    /// applied afterwards.
    /// </summary>
    public const int DefaultSize = 30;
    
    /// <summary>
    /// The setting is clamped to between 0.75 and 2. The value 1 is used while no GameSettings
    /// instance exists.
    /// </summary>
    static float SizeMultiplier => Mathf.Clamp(GameSettings.Instance != null ? GameSettings.Instance.TextSizeMultiplier : 1f,0.75f,2f);
    
    /// <summary>
    /// Accepts any texture path, so an icon without a named helper can still be built here. A size
    /// of 0 scales to 0.
    /// </summary>
    public static string Icon(int size, string path)
    {
        // Example: size 30 at multiplier 1.25 gives 37.5, which is floored to 37 and produces
        // [img=37]path[/img].
        return $"[img={Mathf.FloorToInt(size * SizeMultiplier)}]{path}[/img]";
    }

    /// <summary>
    /// Each helper below only fixes a texture path under Art/Textures/Icons. The optional size is
    /// the unscaled value and still passes through the multiplier.
    /// </summary>
    public static string Card(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Card_Texture.png");
    }

    /// <summary>
    /// The colour variants differ from their base icon only in the file name.
    /// </summary>
    public static string CardPurple(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Card_Purple_Texture.png");
    }
    
    public static string CardPink(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Card_Pink_Texture.png");
    }

    public static string Candy(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Candy_Texture.png");
    }

    public static string CandyPink(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Candy_Pink_Texture.png");
    }
    
    public static string Star(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Star_Texture.png");
    }

    public static string StarPink(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Star_Pink_Texture.png");
    }

    public static string StarRed(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Star_Red_Texture.png");
    }

    public static string Bug(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Bug_Texture.png");
    }

    public static string Fish(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Fish_Texture.png");
    }

    public static string TennisBall(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_TennisBall_Texture.png");
    }

    public static string Coin(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Coin_Texture.png");
    }

    public static string Snake(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Snake_Texture.png");
    }

    public static string Stegosaur(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Stegosaur_Texture.png");
    }

    public static string Cat(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Cat_Texture.png");
    }

    public static string BaseBall(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_BaseBall_Texture.png");
    }

    public static string MusicNote(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_MusicNote_Texture.png");
    }

    public static string Streak(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Streak_Texture.png");
    }

    public static string StarDark(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Star_Dark_Texture.png");
    }

    public static string Shell(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Shell_Texture.png");
    }

    public static string Pterodactylus(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Pterodactylus_Texture.png");
    }

    public static string Turtle(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Turtle_Texture.png");
    }

    public static string Leaf(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Leaf_Texture.png");
    }

    public static string Shield(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Shield_Texture.png");
    }
    
    public static string ShieldPink(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Shield_Pink_Texture.png");
    }

    public static string ChickenEgg(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_ChickenEgg_Texture.png");
    }

    public static string Chicken(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Chicken_Texture.png");
    }

    public static string Hen(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Hen_Texture.png");
    }

    public static string Snowflake(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Snowflake_Texture.png");
    }

    public static string RobotPart(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_RobotPart_Texture.png");
    }

    public static string Dandelion(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Dandelion_Texture.png");
    }

    public static string Rose(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Rose_Texture.png");
    }

    public static string Tulip(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Tulip_Texture.png");
    }

    public static string Marigold(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Marigold_Texture.png");
    }

    public static string WaterLily(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_WaterLily_Texture.png");
    }

    public static string Pirate(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Pirate_Texture.png");
    }

    public static string Parrot(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Parrot_Texture.png");
    }

    public static string Pigeon(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Pigeon_Texture.png");
    }

    public static string Day(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Day_Texture.png");
    }

    public static string Night(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Night_Texture.png");
    }

    public static string SpiderWeb(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_SpiderWeb_Texture.png");
    }

    public static string Poison(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Poison_Texture.png");
    }

    public static string Mushroom(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Mushroom_Texture.png");
    }

    public static string Quest(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Quest_Texture.png");
    }

    public static string Dentist(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_Dentist_Texture.png");
    }

    public static string CandyTax(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_CandyTax_Texture.png");
    }

    public static string CowboyHat(int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Icons/Icon_CowboyHat_Texture.png");
    }

    /// <summary>
    /// Unlike the helpers above, this one reads from the Stickers folder. It builds the same path
    /// that StickerToIcon builds for the id Wormhole.
    /// </summary>
    public static string Wormhole(int size = DefaultSize)
    {
        return Icon(size, "res://Art/Textures/Stickers/Sticker_Wormhole_Texture.png");
    }

    /// <summary>
    /// The id is placed into the file name as given, so its spelling and case must match the
    /// texture's file name. The path is not checked before the tag is built.
    /// </summary>
    public static string StickerToIcon(string stickerId, int size = DefaultSize)
    {
        return Icon(size, $"res://Art/Textures/Stickers/Sticker_{stickerId}_Texture.png");
    }

    public static string ReplaceImageSize(string input, int size)
    {
        // The size is written as given, without the multiplier. A tag built at 37 becomes exactly
        // the passed size. Only the [img=N] form with digits matches, and other image tag forms
        // are left unchanged.
        return Regex.Replace(input, @"\[img=(\d+)\]", $"[img={size}]");
    }
}
