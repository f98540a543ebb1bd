/*
 * Loads item rows into a per-instance table keyed by id, and builds Godot item and icon nodes and
 * script resources from those rows. Textures come from a static preload cache when present;
 * otherwise they are loaded from the row's path on each call. PreloadTextures fills that cache and
 * must run after the rows are read. The cache and the two scene fields are static, so every
 * repository instance shares them. CreateResource turns the row's script column into an object by
 * looking the type up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class ItemsRepository : CSVReader {
	public class Entry : IUnlock, IId {
		public string Id { get; set; }

		public string TexturePath { get; set; }

		public string ShadowTexturePath { get; set; }

		public string IconTexturePath { get; set; }

		public string ScriptType { get; set; }

		public string[] UnlockRequirements { get; set; }

		public string[] AnyOneOfUnlockRequirements { get; set; }
	}
	public struct Preloads {
		public Texture2D Texture;
		public Texture2D ShadowTexture;
	}

	/// <summary>
	/// Per-instance row table, filled by ReadLine and emptied by Initialize.
	/// </summary>
	private readonly Dictionary<StringName, Entry> _items;
	/// <summary>
	/// Static texture cache keyed by item id, so each repository instance reads and fills the same
	/// dictionary.
	/// </summary>
	private static Dictionary<StringName, Preloads> _preloads;
	private static PackedScene _itemScene;
	private static PackedScene _iconScene;

	public ItemsRepository() {
		_items = new Dictionary<StringName, Entry>();
		// The ??= keeps an existing cache, so building a second repository does not throw away
		// textures that are already preloaded.
		_preloads ??= new Dictionary<StringName, Preloads>();
	}
	public IEnumerable<StringName> GetAllItemIds() {
		return _items.Keys;
	}

	public Entry GetItem(StringName name) {
		// The dictionary indexer throws KeyNotFoundException for an unknown id, so callers can
		// check IsValidId first.
		return _items[name];
	}

	public Item CreateItem(StringName itemId) {
		// Load item scene
		_itemScene ??= GD.Load<PackedScene>("res://Content/Items/Item.tscn");

		// Instantiate the scene
		Item item = _itemScene.Instantiate<Item>();
		// Initialize the item
		item.Initialize(itemId);
		// Set the items' texture
		item.Texture.Texture = GetTexture(itemId);
		// Set the items' other texture
		item.Texture2.Texture = item.Texture.Texture;
		// Set the items' shadow texture
		item.Shadow.Texture = GetShadowTexture(itemId);

		// Set the items' anchor preset and anchors
		item.SetAnchorsPreset(Control.LayoutPreset.FullRect);
		// Zeroing all four anchors after the FullRect preset leaves the control anchored to the
		// parent's top-left corner.
		item.AnchorBottom = 0f;
		item.AnchorTop = 0f;
		item.AnchorLeft = 0f;
		item.AnchorRight = 0f;

		// Return the item
		return item;
	}

	public Item CreateIcon(StringName itemId) {
		// The icon scene is loaded once and then reused; unlike CreateItem, no shadow texture is
		// set.
		_iconScene ??= GD.Load<PackedScene>("res://Core/ItemIcon/ItemIcon.tscn");

		Item item = _iconScene.Instantiate<Item>();
		item.Initialize(itemId);
		item.Texture.Texture = GetTexture(itemId);

		item.SetAnchorsPreset(Control.LayoutPreset.FullRect);
		item.AnchorBottom = 0f;
		item.AnchorTop = 0f;
		item.AnchorLeft = 0f;
		item.AnchorRight = 0f;

		item.Texture.SetAnchorsPreset(Control.LayoutPreset.FullRect);
		item.Texture.AnchorBottom = 0f;
		item.Texture.AnchorTop = 0f;
		item.Texture.AnchorLeft = 0f;
		item.Texture.AnchorRight = 0f;

		// The texture rect is sized to the texture's own pixel size and pivoted at its centre; for
		// example, a 64x48 texture gives a pivot of (32, 24).
		item.Texture.CustomMinimumSize = item.Texture.Texture.GetSize();
		item.Texture.Size = item.Texture.CustomMinimumSize;
		item.Texture.PivotOffset = item.Texture.Size / 2f;

		return item;
	}

	/// <summary>
	/// Must run only once after the rows are read, because Dictionary.Add throws if an id is
	/// already cached. During the loop GetTexture misses the cache for each new id and loads from
	/// disk.
	/// </summary>
	public void PreloadTextures() {
		System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
		foreach (KeyValuePair<StringName, Entry> entry in _items) {
			_preloads.Add(entry.Key, new Preloads() {
	Texture = GetTexture(entry.Key), ShadowTexture = GetShadowTexture(entry.Key)
			});
		}
		GD.Print($"It took {stopwatch.ElapsedMilliseconds}ms to preload all item textures");
	}

	public Texture2D GetTexture(StringName itemId) {
		// A cached entry wins over the row's path, including a null texture that was stored by an
		// earlier preload.
		if (_preloads.TryGetValue(itemId, out Preloads preloads)) {
			return preloads.Texture;
		}

		string path = _items[itemId].TexturePath;
		try {
			// If the load returns null or throws, the placeholder sticker texture is returned
			// instead, and an exception is printed first.
			return GD.Load<Texture2D>(path) ?? GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
		} catch (Exception e) {
			GD.PrintErr(e);
			return GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
		}
	}

	/// <summary>
	/// Unlike GetTexture there is no placeholder, so whatever GD.Load returns for the shadow path
	/// is passed on.
	/// </summary>
	private Texture2D GetShadowTexture(StringName itemId) {
		if (_preloads.TryGetValue(itemId, out Preloads preloads)) {
			return preloads.ShadowTexture;
		}

		return GD.Load<Texture2D>(_items[itemId].ShadowTexturePath);
	}

	public ItemResource CreateResource(StringName itemId) {

		// Types are looked up only in the assembly that defines this repository class.
		var assembly = System.Reflection.Assembly.GetAssembly(GetType());
		if (assembly == null) {
			throw new Exception("Failed to get assembly");
		}

		if (!_items.TryGetValue(itemId, out var item)) {
			throw new Exception($"Could not find item with id '{itemId}'");
		}

		string itemScriptType = item.ScriptType;
		// Assembly.GetType needs the full type name, including any namespace, exactly as written
		// in the row's script column.
		Type type = assembly.GetType(itemScriptType);
		if (type == null) {
			throw new Exception("Failed to find type: '" + itemScriptType + "'");
		}

		// Activator.CreateInstance needs a public parameterless constructor; the cast throws
		// InvalidCastException if the type is not an ItemResource.
		return (ItemResource)Activator.CreateInstance(type) ?? throw new Exception($"Failed to create instance of '{type}'");
	}

	/// <summary>
	/// Reads the columns id, required unlocks, any-one-of unlocks, texture path, shadow path and
	/// script type. Columns past the sixth are ignored, and shorter rows are printed and skipped.
	/// </summary>
	protected override void ReadLine(string[] line) {
		if (line.Length < 6) {
			GD.Print("ItemsRepository: invalid line '" + string.Join(",", line) + "'");
			return;
		}

		string id = line[0];
		// Splitting on ';' and dropping empty parts turns "a;;b" into ["a", "b"] and an empty cell
		// into an empty array.
		string[] unlockReqs = line[1].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
		string[] anyOneOfUnlockReqs = line[2].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
		string texturePath = line[3];
		string shadowTexturePath = line[4];
		string script = line[5];

		// Dictionary.Add throws on a repeated id, so each id may appear on only one row.
		_items.Add(id, new Entry() { Id = id, TexturePath = texturePath, ShadowTexturePath = shadowTexturePath, ScriptType = script, UnlockRequirements = unlockReqs, AnyOneOfUnlockRequirements = anyOneOfUnlockReqs });
	}

	protected override void Initialize() {
		_items.Clear();
	}

	public bool IsValidId(StringName itemId) {
		return _items.ContainsKey(itemId);
	}
}
