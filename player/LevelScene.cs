/*
 * Builds the GameLevel scene in code: the LevelManager object first, then cameras, board objects,
 * the manager's child states and boosters, the HUD, and finally the components that link them
 * together. Pooled effects start from a copy of ItemPrefabs.Pooled and grow through the local Pool
 * helper, which appends to two parallel lists. Those lists go to this scene's own CFX_SpawnSystem
 * at the end, so counts[i] is the preload count for pooled[i]. References are handed over inside
 * each object's set callback or added later with Scene.Add, always after the objects they point at
 * have been made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The GameLevel scene: the LevelManager with its state and booster children and challenge
/// components, the board (grid, turn queue above it on its chain, hatchery below, ghost row,
/// banks), the starbar, effects and their pool, the cameras, and the HUD (booster and pause
/// buttons, challenge counters, level-complete counter). The board is in the main camera's space with the grid's
/// bottom-left corner at the origin; the HUD is in the HUD camera's space around (0, 100).
/// </summary>
public static class LevelScene
{
	/// <summary>
	/// The board cell size in world units. The ghost row sits at 7 * Cell = 9.45, seven rows above
	/// the grid's bottom edge, and the cameras' x of 4.05 equals 3 * Cell.
	/// </summary>
	const float Cell = 1.35f;
	/// <summary>
	/// HUD objects are placed around this point, far from the board, where only the HUD camera (10
	/// units behind it) renders them.
	/// </summary>
	static readonly Vector3 Hud = new Vector3(0f, 100f, 0f);

	public static void Build()
	{
		PuzzleData data = PuzzleData.Instance;
		// These are copies, so the level-only effects added below don't enter ItemPrefabs.Pooled.
		// Dictionary's Keys and Values enumerate in matching order, which keeps each prefab paired
		// with its count.
		List<GameObject> pooled = new List<GameObject>(ItemPrefabs.Pooled.Keys);
		List<int> counts = new List<int>(ItemPrefabs.Pooled.Values);

		// The manager's Start loads the level data, so it is the first behaviour to start.
		GameObject managerGo = Scene.Node("LevelManager");
		managerGo.AddComponent<LevelManager>();
		Scene.Add<ModifiedItemGroupsProcessor>(managerGo);

		GameObject camerasGo = Scene.Node("LevelCameras");
		// Orthographic size 8.5 shows 17 units vertically, centred at (4.05, 5) over the board.
		Camera main = Scene.Make<Camera>("MainCamera", camerasGo.transform, c => { c.orthographic = true; c.orthographicSize = 8.5f; });
		main.tag = "MainCamera";
		main.transform.position = new Vector3(4.05f, 5f, -10f);
		// Depth 1 draws the HUD camera after the main camera, and its culling mask limits it to
		// the HUD layer.
		Camera hud = Scene.Make<Camera>("HudCamera", camerasGo.transform, c => { c.orthographic = true; c.orthographicSize = 8.5f; c.depth = 1; c.cullingMask = LayerMask.GetMask("HUD"); });
		hud.transform.position = Hud + Vector3.back * 10f;
		Scene.Add<LevelCameras>(camerasGo, c => { Scene.Set(c, "m_mainCamera", main); Scene.Set(c, "m_hudCamera", hud); });

		// The board.
		LevelGrid grid = Scene.Make<LevelGrid>("LevelGrid", null, g => g.m_cellPrefab = data.GetGridCellPrefab());
		TurnQueue queue = Scene.Make<TurnQueue>("TurnQueue", null, q =>
		{
			// The queue's start point is at (10.5, 11.2), 4.4 units to the right of the queue
			// itself at (6.1, 11.2).
			Scene.Set(q, "m_startTransform", At(Scene.Node("QueueStart").transform, 10.5f, 11.2f));
			Scene.Set(q, "m_activeItemDeco", ItemPrefabs.Prefab<SpriteRenderer>("ActiveItemDeco", r => r.sprite = Scene.BlankSprite).gameObject);
			Scene.Set(q, "m_dragItemDeco", ItemPrefabs.Prefab<Animator>("DragItemDeco").gameObject);
		});
		At(queue.transform, 6.1f, 11.2f);
		// The chain is built after the queue has been placed, so the chain's children are created
		// at the queue's position.
		queue.m_chainEffect = Chain(queue.transform, grid);
		Hatchery hatchery = Scene.Make<Hatchery>("Hatchery", null, h => { h.m_grid = grid; h.m_itemPrefab = data.m_simpleItemPrefab; });
		// Its up axis points down, so template row r lies r rows below the grid.
		hatchery.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
		GhostHatchery ghosts = Scene.Make<GhostHatchery>("GhostHatchery", null, g =>
		{
			Scene.Set(g, "m_grid", grid);
			Scene.Set(g, "m_ghostItemPrefab", ItemPrefabs.Prefab<GhostItem>("GhostItem").gameObject);
		});
		At(ghosts.transform, 0f, 7 * Cell);
		LevelBanks banks = Scene.Make<LevelBanks>("LevelBanks", null, b =>
		{
			Scene.Set(b, "m_grid", grid);
			// Two bank prefabs, worth 500 and 1000 score, each named after its data key.
			Scene.Set(b, "m_bankPrefabs", new[] { Bank("Bank", 500), Bank("BigBank", 1000) });
		});
		HatcheryCover cover = Scene.Make<HatcheryCover>("HatcheryCover", null);
		// The cover is centred at x 4.05, the same x as the camera, just below the grid's bottom
		// edge at y -0.2.
		At(cover.transform, 4.05f, -0.2f);
		TimeBonusSpawner timeBonuses = Scene.Make<TimeBonusSpawner>("TimeBonusSpawner", null);
		Starbar starbar = Scene.Make<Starbar>("Starbar", null, s =>
		{
			Star[] stars = new Star[3];
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i] = Scene.Make<Star>("Star" + i, s.transform, x => x.gameObject.AddComponent<Animator>());
			}
			Scene.Set(s, "m_stars", stars);
			// Registers a half-second clip under the name StarbarHitTheRoofShake on the starbar's
			// Animation.
			s.GetComponent<Animation>().AddClip(new AnimationClip { name = "StarbarHitTheRoofShake", length = 0.5f }, "StarbarHitTheRoofShake");
		});
		At(starbar.transform, 2f, 12.9f);
		LMBackgroundDimOverlay dim = Scene.Make<LMBackgroundDimOverlay>("BackgroundDim", null, d => d.gameObject.AddComponent<SpriteRenderer>());
		// The dim overlay starts inactive.
		dim.gameObject.SetActive(false);
		MirrorBall mirrorBall = Scene.Make<MirrorBall>("MirrorBall", null);
		At(mirrorBall.transform, 4.05f, 14f);
		SpotlightSystem spotlights = Scene.Make<SpotlightSystem>("Spotlights", null, s =>
		{
			Scene.Set(s, "m_grid", grid);
			Scene.Set(s, "m_spotlightLeft", Spotlight("SpotlightLeft", s.transform, true));
			Scene.Set(s, "m_spotlightRight", Spotlight("SpotlightRight", s.transform, false));
		});
		SelectedColumn selectedColumn = Scene.Make<SelectedColumn>("SelectedColumn", null, s =>
		{
			Scene.Set(s, "m_lane", ItemPrefabs.Sprite("Lane", s.transform).gameObject);
			Scene.Set(s, "m_scrollCellPrefab", ItemPrefabs.Prefab<SpriteRenderer>("ScrollCell").gameObject);
		});
		ColumnFull columnFull = Scene.Make<ColumnFull>("ColumnFull", null, c => c.gameObject.AddComponent<SpriteRenderer>());
		// Both targets are in HUD space, 6.5 units above its centre: bonuses fly toward the point
		// 2.5 units right, and the challenge icons sit 2.5 units left.
		GameObject bonusTarget = Node("TimeBonusesTarget", Hud + new Vector3(2.5f, 6.5f, 0f));
		GameObject iconGroup = Node("ChallengeIconGroup", Hud + new Vector3(-2.5f, 6.5f, 0f));

		// The manager's children: states found by name, boosters, the decorator's originals.
		Transform states = Scene.Node("FSMStates", managerGo).transform;
		Scene.Make<LMStatePlayerMove>("PlayerMove", states, s =>
		{
			Scene.Set(s, "m_selectedColumn", selectedColumn);
			Scene.Set(s, "m_columnFullEffect", columnFull);
			Scene.Set(s, "m_newItemMarkPrefab", ItemPrefabs.Prefab<SmartMoveMark>("SmartItemMark", m => m.gameObject.AddComponent<Animator>()).gameObject);
		});
		Scene.Make<LMStateBurnItems>("BurnItems", states, s =>
		{
			Scene.Set(s, "m_flyingTarget", At(Scene.Node("FlyingTarget", s.transform).transform, 4.05f, 13.5f));
			Scene.Set(s, "m_simItemPrefab", ItemPrefabs.Prefab<BurnSimulationItem>("SimItem", b => b.gameObject.AddComponent<Rigidbody2D>()).gameObject);
			Scene.Set(s, "m_symbolLinkSegmentPrefab", Segment("SymbolLinkSegment"));
			Scene.Set(s, "m_colorLinkSegmentPrefab", Segment("ColorLinkSegment"));
		});
		// Kept in a variable so the level-complete animation, built later in the HUD section, can
		// be attached to this state.
		LMLevelComplete levelComplete = Scene.Make<LMLevelComplete>("LevelComplete", states);

		Transform boosters = Scene.Node("Boosters", managerGo).transform;
		// BoosterFlags takes cancelable, then levelBooster: the prismatic booster is a level
		// booster that can't be cancelled, the golden hammer is both, and Midas Touch is neither.
		Scene.Make<PrismaticBooster>("Prismatic", boosters, b => BoosterFlags(b, PuzzleData.BoosterId.Prismatic, false, true));
		Scene.Make<GoldenHammerBooster>("GoldenHammer", boosters, b =>
		{
			BoosterFlags(b, PuzzleData.BoosterId.GoldenHammer, true, true);
			Scene.Set(b, "m_gridHighlight", GridHighlight());
		});
		Scene.Make<MidasTouchBooster>("MidasTouch", boosters, b =>
		{
			BoosterFlags(b, PuzzleData.BoosterId.MidasTouch, false, false);
			// Pooled here, eight copies, in the level's own lists.
			Scene.Set(b, "m_particlesPrefab", Pool(pooled, counts, ItemPrefabs.Particles("MidasTouchParticles"), 8));
		});

		// ItemDecorator's originals: four per colour and per symbol, one for each group-length step.
		foreach (string group in new[] { "Colors", "Symbols" })
		{
			Transform originals = Scene.Node(group, managerGo).transform;
			// With six colours and six symbols, each group gets 4 * 6 = 24 children, named Colors0
			// to Colors23 and Symbols0 to Symbols23.
			for (int i = 0; i < 4 * (group == "Colors" ? ItemPrefabs.Colors : ItemPrefabs.Symbols); i++)
			{
				ItemPrefabs.Sprite(group + i, originals);
			}
		}

		// The HUD.
		Transform hudRoot = Node("Hud", Hud).transform;
		// Each counter hangs under the challenge icon group. The hero counter's Back also carries
		// an AvatarSprite, and the long-chain counter gets an extra LengthText.
		ChallengeCounter scoreCounter = Counter("ScoreCounter", iconGroup.transform, null);
		ChallengeCounter heroCounter = Counter("HeroCounter", iconGroup.transform, typeof(AvatarSprite));
		ChallengeCounter chainCounter = Counter("LongChainCounter", iconGroup.transform, typeof(TextMesh));
		ChallengeCounter treasureCounter = Counter("TreasureboxCounter", iconGroup.transform, null);
		ChallengeCounter mirrorCounter = Counter("MirrorCounter", iconGroup.transform, null);
		GameObject boosterPanel = Node("BoosterPanel", Hud + new Vector3(0f, -7f, 0f));
		// The three buttons sit at x -2, 0 and 2 inside a panel 7 units below the HUD centre.
		BoosterButton(boosterPanel.transform, PuzzleData.BoosterId.Prismatic, -2f);
		BoosterButton(boosterPanel.transform, PuzzleData.BoosterId.GoldenHammer, 0f);
		BoosterButton(boosterPanel.transform, PuzzleData.BoosterId.MidasTouch, 2f);
		GameObject pause = Node("PauseButton", Hud + new Vector3(3.8f, 7.5f, 0f));
		// The pause button goes on the HUD layer so the HUD camera draws it, and its BoxCollider2D
		// gives pointer input something to hit.
		pause.layer = LayerMask.NameToLayer("HUD");
		Scene.Add<BoxCollider2D>(pause);
		Scene.Add<PauseButton>(pause, p => Scene.Set(p, "m_back", ItemPrefabs.Sprite("Back", pause.transform).gameObject));
		// Two sprites keyed by chain length, 6 and 10.
		LongChainText longChainText = Scene.Make<LongChainText>("LongChainText", hudRoot, t => Scene.Set(t, "m_lengthToSprite", new[]
		{
			new LongChainText.LengthSprite { chainlLength = 6, sprite = Scene.BlankSprite },
			new LongChainText.LengthSprite { chainlLength = 10, sprite = Scene.BlankSprite },
		}));
		LevelCompleteAnimation completeAnimation = Scene.Make<LevelCompleteAnimation>("LevelCompleteAnimation", hudRoot, a =>
		{
			a.gameObject.AddComponent<Animator>();
			Scene.Set(a, "m_hudTurnsCountTexts", new[] { Scene.Make<SpriteFontText>("Count0", a.transform), Scene.Make<SpriteFontText>("Count1", a.transform) });
			Scene.Set(a, "m_hudParticles", new[] { Scene.Make<ParticleSystem>("Particles", a.transform) });
			Scene.Set(a, "m_flyingItemPrefab", Pool(pooled, counts, ItemPrefabs.Prefab<Animation>("CompleteSpark").gameObject, 6));
			Scene.Set(a, "m_flyingScoreTextPrefab", ItemPrefabs.Prefab<SpriteFontNumber>("FlyingScoreText", n =>
			{
				Scene.Set(n, "m_font", ItemPrefabs.Font());
				Scene.Set(n, "m_numbers", ItemPrefabs.Digits(n.transform, 5));
			}).gameObject);
			Scene.Set(a, "m_mirrorballEffect", mirrorBall);
			Scene.Set(a, "m_spotlightEffect", spotlights);
		});
		// Added only now, because the animation needs the mirror ball and spotlights and had to be
		// built first.
		Scene.Add<LMLevelComplete>(levelComplete.gameObject, s => Scene.Set(s, "m_animation", completeAnimation));
		Scene.Make<FullHandMovePanel>("FullHandMovePanel", hudRoot, p =>
		{
			Scene.Set(p, "m_text", ItemPrefabs.Sprite("Text", p.transform).gameObject);
			Scene.Set(p, "m_flyingSparkPrefab", Spark("FullHandSpark"));
			Scene.Set(p, "m_smallFlyingSparkPrefab", Spark("SmallFullHandSpark"));
		});

		// The manager's components and references.
		Scene.Add<ScoreChallenge>(managerGo, c => Scene.Set(c, "m_counter", scoreCounter));
		Scene.Add<HeroChallenge>(managerGo, c => Scene.Set(c, "m_counter", heroCounter));
		Scene.Add<LongChainChallenge>(managerGo, c => Scene.Set(c, "m_counter", chainCounter));
		Scene.Add<TreasureboxChallenge>(managerGo, c => Scene.Set(c, "m_counter", treasureCounter));
		Scene.Add<MirrorChallenge>(managerGo, c => Scene.Set(c, "m_counter", mirrorCounter));
		// Four limits, one for each of the four originals per colour and per symbol made under the
		// manager.
		Scene.Add<ItemDecorator>(managerGo, d => Scene.Set(d, "m_limits", new List<int> { 4, 6, 8, 10 }));
		// Pooled with two copies.
		Scene.Add<EdgeToEdgeBonus>(managerGo, e => Scene.Set(e, "m_bonusAnimation", Pool(pooled, counts, ItemPrefabs.Prefab<Animation>("EdgeToEdgeBonus").gameObject, 2)));
		Scene.Add<StrokeAnimation>(managerGo, s =>
		{
			// The stroke number is an Animation prefab with a TextMesh child named Text; six
			// copies are pooled, the same as the stroke particles.
			GameObject number = ItemPrefabs.Prefab<Animation>("StrokeNumber").gameObject;
			Scene.Make<TextMesh>("Text", number.transform);
			Scene.Set(s, "m_strokeNumber", Pool(pooled, counts, number, 6));
			Scene.Set(s, "m_strokeParticles", Pool(pooled, counts, ItemPrefabs.Particles("StrokeParticles"), 6));
			Scene.Set(s, "m_longChainText", longChainText);
			// Scales ascend with chain length: 0.8 at 5, 1 at 10, 1.2 at 20.
			Scene.Set(s, "m_chainLengthScales", new[]
			{
				new StrokeAnimation.LengthScale { chainlLength = 5, scale = 0.8f },
				new StrokeAnimation.LengthScale { chainlLength = 10, scale = 1f },
				new StrokeAnimation.LengthScale { chainlLength = 20, scale = 1.2f },
			});
		});
		// Runs last among the manager's components, once every board, HUD and effect object it
		// references has been created.
		Scene.Add<LevelManager>(managerGo, m =>
		{
			m.m_grid = grid;
			m.m_turnQueue = queue;
			m.m_hatchery = hatchery;
			m.m_banks = banks;
			m.m_ghostHatchery = ghosts;
			m.m_hatcheryCover = cover;
			m.m_timeBonusSpawner = timeBonuses;
			m.m_starbar = starbar;
			m.m_challengeIconGroup = iconGroup.transform;
			m.m_mirrorballEffect = mirrorBall;
			m.m_spotlightSystem = spotlights;
			Scene.Set(m, "m_timeBonusesTarget", bonusTarget.transform);
			Scene.Set(m, "m_backgroundDimOverlay", dim);
		});

		// The spawn system receives the two list objects themselves, which now also hold the Midas
		// Touch particles, complete sparks, edge-to-edge bonus, stroke number and stroke particles
		// added above.
		Scene.Make<CFX_SpawnSystem>("CFX_SpawnSystem", null, s => { s.objectsToPreload = pooled; s.objectsToPreloadTimes = counts; });
		// A BotPlayer is added only when Player.Bot is set.
		if (Player.Bot)
		{
			Scene.Make<BotPlayer>("BotPlayer", null);
		}
	}

	/// <summary>
	/// The chain the queue's items hang on, under the queue so that its Reset clears them. Its slot
	/// markers lie one unit above the queue's places (the second two units left of the first, the
	/// rest one unit apart), one more than the longest queue with its extra item; each slot has a
	/// pivot with its link. The link's break runs straight to its end state.
	/// </summary>
	static ChainIngameManager Chain(Transform queue, LevelGrid grid)
	{
		Animator.SetTransition("break", "BreakFinished");
		Animator.SetTransition("begin", "Begin");
		GameObject go = Scene.Node("ChainIngameManager", queue);
		// The main part is offset (-3, 1) from the chain's root and the small part (-3.05, 0.88).
		ChainUV main = ChainPart("ChainMainPart", go.transform, new Vector3(-3f, 1f, 0f));
		ChainUV small = ChainPart("ChainSmallPart", go.transform, new Vector3(-3.05f, 0.88f, 0f));
		ChainIngame chain = Scene.Make<ChainIngame>("ChainIngame", go.transform, c =>
		{
			Transform[] slots = new Transform[6];
			ChainIngameFollower[] pivots = new ChainIngameFollower[slots.Length];
			for (int i = 0; i < slots.Length; i++)
			{
				// Slot 0 is at x 0; slot i ≥ 1 is at x -1 - i, so slots 1 to 5 sit at -2, -3, -4,
				// -5 and -6, all at y 1.
				Vector3 at = new Vector3(i == 0 ? 0f : -1f - i, 1f, 0f);
				slots[i] = Scene.Make<ChainIngameRef>("Slot" + i, c.transform, r => r.gameObject.AddComponent<SpriteRenderer>().sprite = Scene.BlankSprite).transform;
				slots[i].localPosition = at;
				pivots[i] = Scene.Make<ChainIngameFollower>("Pivot" + i, c.transform);
				pivots[i].transform.localPosition = at;
				Scene.Make<ChainIngameLink>("Link", pivots[i].transform, l =>
				{
					l.gameObject.AddComponent<SpriteRenderer>().sprite = Scene.BlankSprite;
					Scene.Set(l, "anim", l.gameObject.AddComponent<Animator>());
				}).transform.localPosition = new Vector3(0f, -0.5f, 0f);
			}
			Scene.Set(c, "m_slots", slots);
			Scene.Set(c, "m_pivots", pivots);
			Scene.Set(c, "m_chainUVs", new[] { main, small });
		});
		// The manager component is added after the chain exists, so it can be handed the chain,
		// both drawn parts and the grid.
		return Scene.Add<ChainIngameManager>(go, m =>
		{
			Scene.Set(m, "m_chain", chain);
			Scene.Set(m, "m_levelGrid", grid);
			Scene.Set(m, "m_chainMainPart", main.transform);
			Scene.Set(m, "m_chainSmallPart", small.transform);
		});
	}

	/// <summary>A drawn piece of the chain whose texture scrolls while the chain moves.</summary>
	static ChainUV ChainPart(string name, Transform parent, Vector3 at)
	{
		ChainUV part = Scene.Make<ChainUV>(name, parent, u =>
		{
			SpriteRenderer r = u.gameObject.AddComponent<SpriteRenderer>();
			r.sprite = Scene.BlankSprite;
			// Each chain part gets its own new material on the Sprites/Default shader, not a
			// shared one.
			r.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
			Scene.Set(u, "m_animSpeed", 1f);
		});
		part.transform.localPosition = at;
		return part;
	}

	static Transform At(Transform t, float x, float y)
	{
		// Only x and y change; the transform keeps its z.
		t.position = new Vector3(x, y, t.position.z);
		return t;
	}

	static GameObject Node(string name, Vector3 position)
	{
		// A root object placed at a world position.
		GameObject go = Scene.Node(name);
		go.transform.position = position;
		return go;
	}

	static GameObject Pool(List<GameObject> pooled, List<int> counts, GameObject prefab, int count)
	{
		// Both lists are appended together, which keeps each prefab at the same index as its
		// count.
		pooled.Add(prefab);
		counts.Add(count);
		return prefab;
	}

	static ColumnBank Bank(string dataKey, int score)
	{
		// The data key also serves as the prefab's name.
		return ItemPrefabs.Prefab<ColumnBank>(dataKey, b =>
		{
			Scene.Set(b, "m_dataKey", dataKey);
			Scene.Set(b, "m_score", score);
			Scene.Set(b, "m_back", ItemPrefabs.Sprite("Back", b.transform).gameObject);
		});
	}

	/// <summary>A spotlight: its lamp and extra light are drawn with a material the code tints.</summary>
	static SpotlightManager Spotlight(string name, Transform parent, bool left)
	{
		return Scene.Make<SpotlightManager>(name, parent, s =>
		{
			Scene.Set(s, "m_iAmLeftLight", left);
			foreach (string part in new[] { "m_spotlightLight", "m_spotlightExtraLight" })
			{
				// Each light child is named after its field without "m_" (spotlightLight,
				// spotlightExtraLight), and each gets its own Particles/Additive material.
				Scene.Set(s, part, Scene.Make<MeshRenderer>(part.Substring(2), s.transform, r => r.sharedMaterial = new Material(Shader.Find("Particles/Additive"))).gameObject);
			}
		});
	}

	/// <summary>A link segment of a burning group's physics chain.</summary>
	static GameObject Segment(string name)
	{
		return ItemPrefabs.Prefab<JointLinksRenderer>(name, j =>
		{
			// Each segment carries a Rigidbody2D and a DistanceJoint2D so the segments form a
			// joined physics chain.
			j.gameObject.AddComponent<Rigidbody2D>();
			j.gameObject.AddComponent<DistanceJoint2D>();
			j.m_linkSprite = Scene.BlankSprite;
		}).gameObject;
	}

	static GameObject Spark(string name)
	{
		return ItemPrefabs.Prefab<FullHandMoveSpark>(name, s =>
		{
			// Each spark carries both a ParticleSystem and a SpriteRenderer showing the blank
			// sprite.
			s.gameObject.AddComponent<ParticleSystem>();
			s.gameObject.AddComponent<SpriteRenderer>().sprite = Scene.BlankSprite;
		}).gameObject;
	}

	static void BoosterFlags(BoosterBase booster, PuzzleData.BoosterId id, bool cancelable, bool levelBooster)
	{
		Scene.Set(booster, "m_boosterId", id);
		Scene.Set(booster, "m_isCancelable", cancelable);
		Scene.Set(booster, "m_isLevelBooster", levelBooster);
	}

	/// <summary>The golden hammer's grid frame, a canvas in the HUD.</summary>
	static GridHighlight GridHighlight()
	{
		// Placed at the HUD centre; both the frame and its Border child get RectTransforms, and
		// the Border's Image is the one the highlight drives.
		GameObject go = Node("GridHighlight", Hud);
		Scene.Add<RectTransform>(go);
		GameObject border = Scene.Node("Border", go);
		Scene.Add<RectTransform>(border);
		Image image = Scene.Add<Image>(border);
		return Scene.Add<GridHighlight>(go, g => Scene.Set(g, "m_borderImage", image));
	}

	/// <summary>A challenge counter: "Back", its text and what its challenge adds (an avatar or a length text).</summary>
	static ChallengeCounter Counter(string name, Transform parent, System.Type extra)
	{
		// Any non-null type other than AvatarSprite adds only the LengthText child; the type
		// itself is used just for this comparison.
		GameObject go = Scene.Node(name, parent);
		go.AddComponent<Animator>();
		SpriteRenderer back = ItemPrefabs.Sprite("Back", go.transform);
		if (extra == typeof(AvatarSprite))
		{
			back.gameObject.AddComponent<AvatarSprite>();
		}
		else if (extra != null)
		{
			Scene.Make<TextMesh>("LengthText", go.transform);
		}
		SpriteFontText text = Scene.Make<SpriteFontText>("Text", go.transform);
		return Scene.Add<ChallengeCounter>(go, c => Scene.Set(c, "m_counterText", text));
	}

	static void BoosterButton(Transform panel, PuzzleData.BoosterId id, float x)
	{
		// The button is named after its booster, e.g. PrismaticButton, and sits on the HUD layer
		// with a collider for input. Its View child holds the icon and the count text.
		GameObject go = Scene.Node(id + "Button", panel);
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		go.layer = LayerMask.NameToLayer("HUD");
		Scene.Add<BoxCollider2D>(go);
		GameObject view = Scene.Node("View", go);
		ItemPrefabs.Sprite("Icon", view.transform);
		SpriteFontText counter = Scene.Make<SpriteFontText>("Counter", view.transform);
		Scene.Add<BoosterButton>(go, b =>
		{
			Scene.Set(b, "m_view", view);
			Scene.Set(b, "m_counterText", counter);
			Scene.Set(b, "m_boosterId", id);
		});
	}
}
