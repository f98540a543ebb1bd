/// <summary>
/// Keyword ids returned by GetKeywords; a tooltip shows KEYWORDTOOLTIP_{id}_TITLE and
/// KEYWORDTOOLTIP_{id}_DESCRIPTION. Other effects write the same ids as literals.
/// </summary>
public static class KeywordLibrary
{
    public const string ConvertKeyword_Id = "convert";
    public const string FavBarKeyword_Id = "fav bar";
    public const string FeverKeyword_Id = "fever";
    public const string FeverMultiplier_Id = "fever mult";
    public const string HoldThisRoundKeyword_Id = "hold";
    public const string LoseFavKeyword_Id = "on lose fav";
    public const string OpponentLeadingKeyword_Id = "opponent leading";
}
