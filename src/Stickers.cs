/// <summary>
/// Sticker ids (first column of Stickers.dat) that code refers to by name.
/// </summary>
public enum Stickers
{
	Bug1,
	Bug2,
	Bug4,
	Candy1,
	Candy2,
}
