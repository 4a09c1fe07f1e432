/*
 * Builds every asset PuzzleData holds, in code. FillPuzzleData fills the sprite and colour tables
 * with the blank sprite and generated colours, creates the link, effect, grid cell and item
 * prefabs, and hands them to PuzzleData through Scene.Set, finishing with Scene.Fill. Each effect
 * it routes through Pool is recorded in the shared Pooled dictionary, which FirstScene's spawn
 * system and LevelScene read afterwards, so the fill has to come first. Every item prefab starts
 * in Item with its BaseItem flags; Linkable, Blocker, Mirror, Treasurebox or Diamonds then add the
 * named children and FSM states that item kind uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PuzzleData's assets, built in code: the item prefabs with the children their code finds by name
/// (Back, Symbol, FSMStates/Drop...), the grid cell, link and effect prefabs, and the sprite and
/// colour tables indexed by colour or symbol. Art is the blank placeholder.
/// </summary>
public static class ItemPrefabs
{
	/// <summary>Colours and symbols of the puzzle; the level files' masks use the low bits.</summary>
	public const int Colors = 6;
	public const int Symbols = 6;

	/// <summary>Effect prefabs the pool (CFX_SpawnSystem) preloads, with the count of each.</summary>
	public static readonly Dictionary<GameObject, int> Pooled = new Dictionary<GameObject, int>();

	public static void FillPuzzleData(PuzzleData data)
	{
		// Cleared before refilling so a repeated fill starts from an empty pool list; because the
		// dictionary is keyed by prefab, a prefab pooled twice keeps only its last count.
		Pooled.Clear();
		// Sprite tables by colour, by colour with the universal index (Colors), by mirror colour + 1
		// (-1 to universal), and by symbol.
		Tables(data, Colors, "sphereBackground", "strokeBack", "outlineMasks", "backgroundLinked", "colorLinks", "colorDiagonalLinks", "colorJointLinks");
		Tables(data, Colors + 1, "treasureboxColors", "treasureboxLidColors", "treasureboxLocks");
		// With eight entries and the +1 shift, mirror colour -1 reads index 0 and colour 5 reads
		// index 6.
		Tables(data, Colors + 2, "mirrorColors", "mirrorFragmentsColors");
		Tables(data, Symbols, "symbols", "freeSymbols", "activeSymbols", "symbolMasks", "strokeSymbol");
		Tables(data, 1, "activeSpecialSymbols");
		Tables(data, 3, "boosterIcons");
		Tables(data, 4, "m_rankRewardImages");
		data.electricityColors = Palette(Colors + 1);
		data.mirrorFlipCurtainColors = Palette(Colors + 1);
		data.m_rankColors = Palette(6);
		// Five reward prefabs, named FlyingReward0 to FlyingReward4 by their index.
		data.m_flyingRewards = new GameObject[5];
		for (int i = 0; i < data.m_flyingRewards.Length; i++)
		{
			data.m_flyingRewards[i] = Prefab<FlyingReward>("FlyingReward" + i).gameObject;
		}

		data.directLinkPrefab = Link("DirectLink");
		data.diagonalLinkPrefab = Link("DiagonalLink");
		data.symbolLinkDiagonalBackPrefab = Link("SymbolLinkDiagonalBack");
		data.symbolLinkDiagonalPrefab = Link("SymbolLinkDiagonal");
		data.symbolLinkHorizontalPrefab = Link("SymbolLinkHorizontal");
		data.symbolLinkVerticalPrefab = Link("SymbolLinkVertical");
		// The deco's Animation gets a half-second clip registered under the name HitTheRoof, so a
		// clip by that name exists on the prefab.
		Animation deco = Prefab<Animation>("HitTheRoofDeco");
		deco.AddClip(new AnimationClip { name = "HitTheRoof", length = 0.5f }, "HitTheRoof");
		data.hitTheRoofItemDecoPrefab = deco.gameObject;
		data.animPuffMask = Prefab<Animator>("AnimPuffMask", Drawn).gameObject;
		// Pool records how many copies the spawn system preloads: 12 chain scores, 12 small
		// explosions, 4 mirror breaks, 30 burned-fragment effects and 3 time bonus effects.
		data.chainScore = Pool(ChainScore(), 12);
		data.psSmallExplosion = Pool(Particles("SmallExplosion"), 12);
		data.psMirrorBreak = Pool(Particles("MirrorBreak"), 4);
		data.psMirrorFragmentBurnedItem = Pool(Particles("MirrorFragmentBurnedItem"), 30);
		data.psTimeBonus = Pool(Particles("TimeBonusVfx"), 3);

		GameObject cell = Prefab<GridCell>("GridCell", Drawn).gameObject;
		// Linkable's flags are canFall, canLink, the idle state type, then whether Link and Burn
		// states are added; the stone falls but never links, and the wind item links but gets no
		// Fall state.
		data.m_simpleItemPrefab = Linkable<SimpleItem>("SimpleItem", true, true, typeof(StateItemIdle), true, true);
		data.m_stoneItemPrefab = Linkable<SimpleItem>("StoneItem", true, false, typeof(StateStoneItemIdle), false, false);
		GameObject wind = Linkable<SimpleItem>("WindItem", false, true, typeof(StateWindItemIdle), true, true);
		data.m_prizmaticItemPrefab = Linkable<PrismaticItem>("PrismaticItem", true, true, typeof(StateItemIdle), true, true);
		// The golden nail has no prefab of its own; it is the same object as the stone item.
		data.m_goldenNailItemPrefab = data.m_stoneItemPrefab;
		data.m_diamondsItemPrefab = Diamonds();
		// The time bonus's m_container is a child named Container that carries a TrailRenderer.
		data.m_timeBonusItemPrefab = Prefab<TimeBonus>("TimeBonus", t => Scene.Set(t, "m_container", Scene.Make<TrailRenderer>("Container", t.transform).gameObject)).gameObject;
		// Unknown selects the diamonds tutorial; LevelAssets caches it, so this is the same prefab
		// a level's tutorial uses.
		data.m_tutorialDiamondsPrefab = LevelAssets.Tutorial(PuzzleData.BoosterId.Unknown);
		// Ten prefabs in all. The wind item, mirror, treasure box and the three blockers appear
		// only in this list, not in a field of their own.
		GameObject[] items =
		{
			data.m_simpleItemPrefab, data.m_stoneItemPrefab, wind, data.m_prizmaticItemPrefab, Mirror(), Treasurebox(),
			data.m_diamondsItemPrefab, Blocker<PipeItem>("PipeItem", true, "m_back"), Blocker<ScissorItem>("ScissorItem", false, "m_back", "m_glow"),
			Blocker<EmptyCellItem>("EmptyCellItem", true),
		};
		// These fields are set only after every prefab above exists; the booster list holds a
		// single entry, mapping Prismatic to the prismatic ball.
		Scene.Set(data, "m_itemPrefabs", items);
		Scene.Set(data, "m_boosterItemPrefabs", new[] { new PuzzleData.BoosterItemPrefab { m_boosterId = PuzzleData.BoosterId.Prismatic, m_prefab = data.m_prizmaticItemPrefab } });
		Scene.Set(data, "m_gridCellPrefab", cell);
		Scene.Set(data, "m_backgrounds", new[] { new Texture2D(64, 64), new Texture2D(64, 64) });
		Scene.Set(data, "m_blurredBackgrounds", new[] { new Texture2D(64, 64), new Texture2D(64, 64) });
		// Scene.Fill runs last, after every field this method sets explicitly.
		Scene.Fill(data);
	}

	/// <summary>A prefab root with one component, set and filled.</summary>
	internal static T Prefab<T>(string name, Action<T> set = null) where T : Component
	{
		// Engine.NewPrefab makes the root object; Scene.Add attaches T to it and runs set on the
		// new component.
		return Scene.Add(Engine.NewPrefab(name), set);
	}

	/// <summary>A child showing the blank sprite.</summary>
	internal static SpriteRenderer Sprite(string name, Transform parent)
	{
		return Scene.Make<SpriteRenderer>(name, parent, r => r.sprite = Scene.BlankSprite);
	}

	/// <summary>A blank sprite renderer on the object itself.</summary>
	static void Drawn(Component c)
	{
		Scene.Add<SpriteRenderer>(c.gameObject, r => r.sprite = Scene.BlankSprite);
	}

	/// <summary>
	/// Each named field gets its own array of count entries, all the blank sprite; with count 7,
	/// for example, indices 0 to 6 are all readable.
	/// </summary>
	static void Tables(PuzzleData data, int count, params string[] fields)
	{
		foreach (string field in fields)
		{
			Sprite[] sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
			{
				sprites[i] = Scene.BlankSprite;
			}
			Scene.Set(data, field, sprites);
		}
	}

	/// <summary>
	/// Bits 0, 1 and 2 of the index switch red, green and blue between 0.3 and 1. Index 5 (binary
	/// 101) gives (1, 0.3, 1), and index 0 gives a dim grey (0.3, 0.3, 0.3).
	/// </summary>
	static Color[] Palette(int count)
	{
		Color[] colors = new Color[count];
		for (int i = 0; i < count; i++)
		{
			colors[i] = new Color((i & 1) != 0 ? 1f : 0.3f, (i & 2) != 0 ? 1f : 0.3f, (i & 4) != 0 ? 1f : 0.3f, 1f);
		}
		return colors;
	}

	internal static GameObject Pool(GameObject prefab, int count)
	{
		// Setting by key rather than adding means pooling a prefab again only overwrites its
		// count. The prefab is returned so the call can wrap a field assignment.
		Pooled[prefab] = count;
		return prefab;
	}

	/// <summary>A one-shot particle effect.</summary>
	internal static GameObject Particles(string name)
	{
		return Prefab<ParticleSystem>(name, p => { p.duration = 1f; p.loop = false; }).gameObject;
	}

	/// <summary>A font whose digits and signs are the blank sprite.</summary>
	internal static SimpleSpriteFont Font()
	{
		// The glyphs cover the characters 0 to 9, plus, minus and x; the font is a
		// ScriptableObject, not a scene object.
		SimpleSpriteFont font = ScriptableObject.CreateInstance<SimpleSpriteFont>();
		List<SimpleSpriteFont.Glyph> glyphs = new List<SimpleSpriteFont.Glyph>();
		foreach (char c in "0123456789+-x")
		{
			glyphs.Add(new SimpleSpriteFont.Glyph { character = c, sprite = Scene.BlankSprite });
		}
		Scene.Set(font, "m_glyphs", glyphs.ToArray());
		return font;
	}

	/// <summary>
	/// Children are named Digit0 up to Digit(count - 1); ChainScore asks for 6 and LevelScene's
	/// flying score text for 5.
	/// </summary>
	internal static SpriteRenderer[] Digits(Transform parent, int count)
	{
		SpriteRenderer[] digits = new SpriteRenderer[count];
		for (int i = 0; i < count; i++)
		{
			digits[i] = Sprite("Digit" + i, parent);
		}
		return digits;
	}

	static GameObject ChainScore()
	{
		return Prefab<ChainScore>("ChainScore", c =>
		{
			Scene.Set(c, "m_font", Font());
			Scene.Set(c, "m_numbers", Digits(c.transform, 6));
			// Limits ascend, and the last one is int.MaxValue, so every int score falls at or
			// below some entry's limit.
			Scene.Set(c, "m_scoreColors", new[]
			{
				new ChainScore.ScoreColor { limit = 1000, color = Color.white, targetScale = 0.8f },
				new ChainScore.ScoreColor { limit = 5000, color = Color.yellow, targetScale = 0.9f },
				new ChainScore.ScoreColor { limit = int.MaxValue, color = Color.red, targetScale = 1f },
			});
		}).gameObject;
	}

	/// <summary>A link: the drawn "Link" and its "Glow".</summary>
	static GameObject Link(string name)
	{
		return Prefab<Animator>(name, a =>
		{
			Sprite("Link", a.transform);
			Sprite("Glow", a.transform).color = new Color(1f, 1f, 1f, 0f);
		}).gameObject;
	}

	/// <summary>An item prefab whose data key is its name, with the BaseItem flags its kind has.</summary>
	static T Item<T>(string name, bool closeCell, bool canFall, bool canLink, int layer) where T : BaseItem
	{
		// A single helper sets every flag; m_canBreak starts equal to closeCell, and Blocker
		// overrides it to false afterwards.
		GameObject go = Engine.NewPrefab(name);
		T item = go.AddComponent<T>();
		Scene.Set(item, "m_dataKey", name);
		Scene.Set(item, "m_isCloseCell", closeCell);
		Scene.Set(item, "m_canFall", canFall);
		Scene.Set(item, "m_canLink", canLink);
		Scene.Set(item, "m_canBreak", closeCell);
		Scene.Set(item, "m_layer", layer);
		return item;
	}

	/// <summary>The FSMStates children, each with its state behaviour pointing back at the item.</summary>
	static void States(BaseItem item, params object[] namesAndTypes)
	{
		Transform states = Scene.Node("FSMStates", item.transform).transform;
		// The arguments alternate a child name and a component Type, read two at a time, so an odd
		// count throws when index i + 1 is read.
		for (int i = 0; i < namesAndTypes.Length; i += 2)
		{
			Component state = Scene.Node((string)namesAndTypes[i], states).AddComponent((Type)namesAndTypes[i + 1]);
			// Every state except the stone's idle gets m_item pointing at the item's root.
			if (!(state is StateStoneItemIdle))
			{
				Scene.Set(state, "m_item", item.gameObject);
			}
			// The wind idle state looks up the item's Back and Symbol children. Linkable creates
			// them before it calls States; if that order were reversed, Find would return null and
			// .gameObject would throw.
			if (state is StateWindItemIdle)
			{
				Scene.Set(state, "m_back", item.transform.Find("Back").gameObject);
				Scene.Set(state, "m_symbol", item.transform.Find("Symbol").gameObject);
			}
			Scene.Fill(state);
		}
	}

	/// <summary>A ball (simple, stone, wind or prismatic): Back/Symbol and the other drawn parts, and its states.</summary>
	static GameObject Linkable<T>(string name, bool canFall, bool canLink, Type idle, bool link, bool burn) where T : LinkableItem
	{
		// Every ball closes its cell and sits on layer 0; only canFall and canLink differ between
		// kinds.
		T item = Item<T>(name, true, canFall, canLink, 0);
		// Only the prismatic ball is marked as a booster.
		Scene.Set(item, "m_isBooster", typeof(T) == typeof(PrismaticItem));
		item.gameObject.AddComponent<Animator>();
		item.gameObject.AddComponent<ItemStateParams>();
		// What the level's debug right-click finds under the pointer.
		item.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
		// SimpleItem-based balls (simple, stone, wind) get six drawn parts, while the prismatic
		// ball gets only two. Each part is stored in the field named m_ plus the part name with a
		// lower-case first letter, e.g. StrokeBack goes to m_strokeBack.
		string[] parts = item is SimpleItem ? new[] { "Back", "Symbol", "SymbolGlow", "SymbolMask", "StrokeBack", "StrokeSymbol" } : new[] { "Back", "StrokeBack" };
		foreach (string part in parts)
		{
			Scene.Set(item, "m_" + char.ToLower(part[0]) + part.Substring(1), Sprite(part, item.transform).gameObject);
		}
		// Drop, Idle and MoveUp are always present. The stone (canFall true, link and burn false)
		// therefore ends with Drop, Idle, MoveUp and Fall.
		List<object> states = new List<object> { "Drop", typeof(StateItemDrop), "Idle", idle, "MoveUp", typeof(StateItemMoveUp) };
		if (canFall)
		{
			states.AddRange(new object[] { "Fall", typeof(StateItemFall) });
		}
		if (link)
		{
			states.AddRange(new object[] { "Link", typeof(StateItemLink) });
		}
		if (burn)
		{
			states.AddRange(new object[] { "Burn", typeof(StateItemBurn) });
		}
		States(item, states.ToArray());
		Scene.Fill(item);
		return item.gameObject;
	}

	/// <summary>A pipe, scissor or empty cell: drawn parts only; it doesn't move.</summary>
	static GameObject Blocker<T>(string name, bool closeCell, params string[] parts) where T : BaseItem
	{
		// A blocker that closes its cell (pipe, empty cell) sits on layer 0; the scissor does not
		// close its cell and sits on layer 1.
		T item = Item<T>(name, closeCell, false, false, closeCell ? 0 : 1);
		Scene.Set(item, "m_canBreak", false);
		foreach (string part in parts)
		{
			// Each part is a field name, and the child's name drops the "m_" prefix, so m_back
			// becomes a child named "back" and m_glow one named "glow".
			Scene.Set(item, part, Sprite(part.Substring(2), item.transform).gameObject);
		}
		Scene.Fill(item);
		return item.gameObject;
	}

	static GameObject Mirror()
	{
		// The mirror doesn't close its cell, fall or link, and sits on layer 1.
		MirrorItem mirror = Item<MirrorItem>("MirrorItem", false, false, false, 1);
		Scene.Set(mirror, "m_back", Sprite("Back", mirror.transform).gameObject);
		SpriteRenderer curtain = Sprite("FlipCurtain", mirror.transform);
		curtain.gameObject.AddComponent<Animator>();
		Scene.Set(mirror, "m_flipCurtain", curtain);
		Scene.Set(mirror, "m_flipMark", Sprite("FlipMark", mirror.transform).gameObject);
		MirrorFragment fragment = Prefab<MirrorFragment>("MirrorFragment", f =>
		{
			Drawn(f);
			f.gameObject.AddComponent<TrailRenderer>();
		});
		// Each mirror has its fragment prefab pooled at ten copies.
		Scene.Set(mirror, "m_fragment", Pool(fragment.gameObject, 10));
		Scene.Fill(mirror);
		return mirror.gameObject;
	}

	static GameObject Treasurebox()
	{
		// The treasure box closes its cell and falls, but does not link. It gets only Fall and
		// MoveUp states, so it never receives a Drop or Idle child.
		TreasureboxItem box = Item<TreasureboxItem>("TreasureboxItem", true, true, false, 0);
		box.gameObject.AddComponent<Animator>();
		box.gameObject.AddComponent<ItemStateParams>();
		Scene.Set(box, "m_lockSprites", new[] { Sprite("Lock1", box.transform), Sprite("Lock2", box.transform), Sprite("Lock3", box.transform) });
		Animator effect = Prefab<Animator>("TreasureboxConnection", a => Sprite("Color", a.transform));
		Scene.Set(box, "m_connectionEffectPrefab", effect.gameObject);
		States(box, "Fall", typeof(StateItemFall), "MoveUp", typeof(StateItemMoveUp));
		Scene.Fill(box);
		((ParticleSystem)Scene.Get(box, "m_destroyParticles")).duration = 1f;
		return box.gameObject;
	}

	/// <summary>The gems around a cell, one prefab per DiamondType value (None's is never used).</summary>
	static GameObject Diamonds()
	{
		// Like the mirror, the diamonds item doesn't close its cell, fall or link, and sits on
		// layer 1.
		DiamondsItem item = Item<DiamondsItem>("DiamondsItem", false, false, false, 1);
		GameObject[] gems = new GameObject[4];
		for (int i = 0; i < gems.Length; i++)
		{
			// Each gem prefab is named Gem followed by the DiamondType name for index 0 to 3.
			gems[i] = Prefab<SpriteRenderer>("Gem" + (DiamondType)i, r => r.sprite = Scene.BlankSprite).gameObject;
		}
		Scene.Set(item, "m_diamondPrefabs", gems);
		Scene.Fill(item);
		return item.gameObject;
	}
}
