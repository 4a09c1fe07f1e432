using System.Collections.Generic;
using AElf.Automaton;
using UnityEngine;

/// <summary>
/// The map scene (MapMeadow) as Unity loads it: the map path with one level button per level of
/// GameManager.m_levels (in level order under the spline's item holder), the scroller and its
/// follow camera, the avatars, the episode themes with their triggers, the music triggers, the
/// colour gates and the decor. The path runs along +z, the way the theme controller counts
/// forward; an episode starts at level 0 and at every gate level, as VisualThemes counts them.
/// Art is a blank placeholder.
/// </summary>
public static class MapScene
{
	const int c_levelLayer = 15;
	/// <summary>Distance between path nodes along z, and how far they swing to the sides.</summary>
	const float c_spacing = 4f;
	const float c_swing = 0.6f;
	/// <summary>Path nodes past the last level: MapScroller keeps the target 70 points off the end.</summary>
	const int c_nodesPast = 5;
	const float c_followDistance = 7f;
	const float c_followHeight = 9f;

	static readonly Color[] s_palette =
	{
		new Color(0.55f, 0.8f, 0.45f), new Color(0.95f, 0.7f, 0.4f), new Color(0.6f, 0.55f, 0.9f), new Color(0.95f, 0.85f, 0.35f),
	};

	public static void Build()
	{
		List<LevelData> levelData = GameManager.Instance.m_levels;
		List<int> episodes = new List<int> { 0 };
		for (int i = 0; i < levelData.Count; i++)
		{
			if (levelData[i].IsGate)
			{
				episodes.Add(i);
			}
		}

		// The path and the levels: the manager builds the path from the spline in its Awake, so it
		// comes first; the scroller, the themes and the avatars read it in theirs.
		GameObject managerObject = Scene.Node("MapManager");
		List<SelectableLevel> levels = new List<SelectableLevel>();
		MapSpline spline = BuildSpline(managerObject.transform, levelData.Count, levels);
		MapManager manager = Scene.Add<MapManager>(managerObject, m => Scene.Set(m, "m_mapSpline", spline));

		Camera camera = BuildCamera();

		VisualThemeLight light = BuildLight();
		VisualThemes themes = BuildThemes(episodes, levels.Count, light, camera.GetComponent<VisualThemeController>());
		manager.VisualThemes = themes;
		manager.VisualThemesMap = themes.GetComponent<VisualThemesMap>();

		BuildAvatars();

		GameObject music = Scene.Node("MusicTriggers");
		GameObject gates = Scene.Node("ColorGates");
		for (int e = 0; e < episodes.Count; e++)
		{
			// Each episode's music plays while the camera looks at its stretch of the path, from
			// halfway before its first level.
			float start = e == 0 ? -c_spacing * 2f : LevelZ(episodes[e]) - c_spacing * 0.5f;
			float end = e == episodes.Count - 1 ? LevelZ(levels.Count + c_nodesPast) : LevelZ(episodes[e + 1]) - c_spacing * 0.5f;
			MapMusicTrigger trigger = Scene.Make<MapMusicTrigger>("MusicWorld" + (e + 1), music.transform, t =>
			{
				Scene.Set(t, "m_fabricEventName", "Play/Music/Map/World" + (e + 1));
				Scene.Set(t, "m_stopOnExit", true);
			});
			trigger.transform.position = new Vector3(0f, 0f, (start + end) * 0.5f - c_followDistance);
			Trigger(trigger.gameObject, new Vector3(60f, 60f, end - start));

			Color tint = s_palette[e % s_palette.Length];
			ColorGate gate = Scene.Make<ColorGate>("ColorGate" + (e + 1), gates.transform, g =>
			{
				g.m_color = tint * 0.4f;
				g.m_mainLightColor = tint;
				g.m_fogColor = tint * 0.8f;
			});
			gate.transform.position = levels[episodes[e]].transform.position;
			if (e > 0)
			{
				MeshRenderer effect = Mesh("GateEffect" + e, gates.transform, levels[episodes[e]].transform.position + Vector3.up);
				effect.sharedMaterial.SetColor("_TintColor", Color.white);
				Scene.Add<VisualThemeGateEffect>(effect.gameObject, g => Scene.Set(g, "m_gateEffectTintColor", tint));
			}
		}
		Scene.Add<ColorGateManager>(gates, m => Scene.Set(m, "m_mainLight", light.GetComponent<Light>()));

		// The levels still to come, faded, past the last level.
		MeshRenderer upcoming = Mesh("UpcomingLevels", null, NodePosition(levels.Count + 2));
		upcoming.sharedMaterial.SetColor("_TintColor", Color.white);
		Scene.Add<UpcomingLevels>(upcoming.gameObject, u => Scene.Set(u, "m_alphaValue", 0.5f));

		BuildDecor();
	}

	static float LevelZ(int levelIndex)
	{
		return NodePosition(levelIndex + 1).z;
	}

	/// <summary>Node 0 is before the first level; level i stands on node i + 1.</summary>
	static Vector3 NodePosition(int node)
	{
		return new Vector3(node % 2 == 0 ? -c_swing : c_swing, 0f, node * c_spacing);
	}

	static MapSpline BuildSpline(Transform parent, int levelCount, List<SelectableLevel> levels)
	{
		GameObject nodePrefab = Engine.NewPrefab("SplineNode");
		nodePrefab.AddComponent<MapSplineNode>();
		GameObject levelPrefab = LevelPrefab();

		GameObject splineObject = Scene.Node("MapSpline", parent);
		Transform nodesRoot = Scene.Node("Nodes", splineObject).transform;
		Transform itemsRoot = Scene.Node("Levels", splineObject).transform;
		List<Transform> nodes = new List<Transform>();
		for (int k = 0; k < levelCount + 1 + c_nodesPast; k++)
		{
			nodes.Add(Place(nodePrefab, "Node" + k, nodesRoot, NodePosition(k)).transform);
		}
		for (int i = 0; i < levelCount; i++)
		{
			SelectableLevel level = Place(levelPrefab, "Level" + (i + 1), itemsRoot, NodePosition(i + 1)).GetComponent<SelectableLevel>();
			level.SetLevelIndex(i);
			levels.Add(level);
		}
		return Scene.Add<MapSpline>(splineObject, s =>
		{
			Scene.Set(s, "m_splineNodePrefab", nodePrefab);
			Scene.Set(s, "m_splineNodesRoot", nodesRoot);
			Scene.Set(s, "m_splineNodes", nodes);
			Scene.Set(s, "m_splineResolution", 1);
			Scene.Set(s, "m_levelComponent", levelPrefab);
			Scene.Set(s, "m_itemHolder", itemsRoot.gameObject);
		});
	}

	/// <summary>A prefab instance placed in the scene, as the spline editor left it.</summary>
	static GameObject Place(GameObject prefab, string name, Transform parent, Vector3 position)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.name = name;
		go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		return go;
	}

	/// <summary>
	/// A level button: the collider on layer 15 on the root itself (the tap test wants the root),
	/// the container that flips face down while locked, with its base, buttons, numbers, stars,
	/// hero stars, challenge icon and glow; the tap indicator and the avatar anchors.
	/// </summary>
	static GameObject LevelPrefab()
	{
		GameObject root = Engine.NewPrefab("Level");
		root.layer = c_levelLayer;
		SimpleSpriteFont font = DigitFont();
		Transform container = Scene.Node("Container", root).transform;
		MapLevelBaseElement baseElement = Scene.Add<MapLevelBaseElement>(Mesh("Base", container, Vector3.zero).gameObject);
		GameObject normal = Mesh("ButtonNormal", container, new Vector3(0f, 0.1f, 0f)).gameObject;
		GameObject hero = Mesh("ButtonHero", container, new Vector3(0f, 0.1f, 0f)).gameObject;
		SpriteFontText number = Number("LevelNumber", container, font, new Vector3(0f, 0.2f, 0f), 90f);
		SpriteFontText locked = Number("LevelNumberLocked", container, font, new Vector3(0f, -0.2f, 0f), -90f);
		GameObject effect = Engine.NewPrefab("StarAppearEffect");
		effect.AddComponent<ParticleSystem>().loop = false;
		GameObject fragment = Engine.NewPrefab("StarFragment");
		Scene.Add<SpriteRenderer>(fragment, r => r.sprite = Scene.BlankSprite);
		Scene.Add<FlyingHeart>(fragment);
		List<MapStar> stars = Stars(Scene.Node("Stars", container).transform, 0.6f, effect, fragment);
		GameObject extra = Scene.Node("ExtraStars", container);
		List<MapStar> extraStars = Stars(extra.transform, 0.9f, effect, fragment);
		MapChallengeIcon icon = Scene.Add<MapChallengeIcon>(Mesh("ChallengeIcon", container, new Vector3(0.9f, 0.3f, -0.6f)).gameObject, c =>
		{
			Scene.Set(c, "m_scoreChallengeMaterial", Material("ChallengeScore"));
			Scene.Set(c, "m_mirrorChallengeMaterial", Material("ChallengeMirror"));
			Scene.Set(c, "m_treasureboxChallengeMaterial", Material("ChallengeTreasurebox"));
			Scene.Set(c, "m_heroChallengeMaterial", Material("ChallengeHero"));
		});
		GameObject glow = Mesh("SelectedGlow", container, Vector3.zero).gameObject;

		Animator indicator = Scene.Make<Animator>("ClickedIndicator", root.transform);
		Transform player = Scene.Node("AvatarPlayer", root).transform;
		player.localPosition = new Vector3(0f, 0.8f, -0.8f);
		List<Transform> friends = new List<Transform>();
		foreach (string slot in new[] { "Front", "Middle", "Back" })
		{
			Transform anchor = Scene.Node("AvatarFriend" + slot, root).transform;
			anchor.localPosition = new Vector3(-1.2f, 0.8f, slot == "Front" ? -0.6f : slot == "Middle" ? 0f : 0.6f);
			friends.Add(anchor);
		}
		Scene.Add<BoxCollider>(root, c => c.size = new Vector3(2.4f, 0.6f, 2.4f));
		Scene.Add<SelectableLevel>(root, l =>
		{
			Scene.Set(l, "m_stars", stars);
			Scene.Set(l, "m_extraStars", extraStars);
			Scene.Set(l, "m_mainContainer", container.gameObject);
			Scene.Set(l, "m_levelNumber", number);
			Scene.Set(l, "m_levelNumberLocked", locked);
			Scene.Set(l, "m_extraStarsContainer", extra);
			Scene.Set(l, "m_buttonNormal", normal);
			Scene.Set(l, "m_buttonHero", hero);
			Scene.Set(l, "m_challengeIcon", icon);
			Scene.Set(l, "m_levelClickedIndicator", indicator);
			Scene.Set(l, "m_playerAvatarTransform", player);
			Scene.Set(l, "m_friendAvatarTransforms", friends);
			Scene.Set(l, "m_mapLevelBaseElement", baseElement);
			Scene.Set(l, "m_selectedObjectGlow", glow);
		});
		return root;
	}

	/// <summary>Three stars in an arc above the button; each lit star flies a fragment to the HUD.</summary>
	static List<MapStar> Stars(Transform parent, float radius, GameObject effect, GameObject fragment)
	{
		List<MapStar> stars = new List<MapStar>();
		Material empty = Material("StarEmpty");
		for (int i = 0; i < 3; i++)
		{
			float angle = (i - 1) * 35f * Mathf.Deg2Rad;
			MeshRenderer star = Mesh("Star" + (i + 1), parent, new Vector3(Mathf.Sin(angle) * radius, 0.4f, Mathf.Cos(angle) * radius));
			stars.Add(Scene.Add<MapStar>(star.gameObject, s =>
			{
				Scene.Set(s, "m_starEmpty", empty);
				Scene.Set(s, "m_starAppearEffectPrefab", effect);
				Scene.Set(s, "m_fragment", fragment);
			}));
		}
		return stars;
	}

	static SpriteFontText Number(string name, Transform parent, SimpleSpriteFont font, Vector3 position, float tilt)
	{
		SpriteFontText text = Scene.Make<SpriteFontText>(name, parent, t =>
		{
			Scene.Set(t, "spriteFont", font);
			Scene.Set(t, "m_alignment", SpriteFontText.TextAlignment.Center);
		});
		text.transform.localPosition = position;
		text.transform.localEulerAngles = new Vector3(tilt, 0f, 0f);
		return text;
	}

	/// <summary>The map's number font: a glyph for each digit.</summary>
	static SimpleSpriteFont DigitFont()
	{
		SimpleSpriteFont font = ScriptableObject.CreateInstance<SimpleSpriteFont>();
		font.name = "MapNumbers";
		SimpleSpriteFont.Glyph[] glyphs = new SimpleSpriteFont.Glyph[10];
		for (int i = 0; i < glyphs.Length; i++)
		{
			glyphs[i] = new SimpleSpriteFont.Glyph { character = (char)('0' + i), sprite = Scene.BlankSprite };
		}
		Scene.Set(font, "m_glyphs", glyphs);
		Scene.Set(font, "m_defaultMaterial", Material("MapNumbers"));
		return font;
	}

	/// <summary>
	/// The scroller moves its target along the path; the camera follows it from behind and above
	/// (a perspective camera tagged MainCamera). The camera's collider is what the theme and music
	/// triggers react to, and the theme controller on it tracks which way it travels.
	/// </summary>
	static Camera BuildCamera()
	{
		GameObject scroller = Scene.Node("MapScroller");
		GameObject target = Scene.Node("CameraTarget", scroller);
		GameObject cameraObject = Scene.Node("MapCamera");
		cameraObject.tag = "MainCamera";
		Camera camera = Scene.Add<Camera>(cameraObject, c =>
		{
			c.orthographic = false;
			c.nearClipPlane = 0.3f;
			c.farClipPlane = 200f;
		});
		Scene.Add<FovControl>(cameraObject);
		Scene.Add<SmoothFollow>(cameraObject, f =>
		{
			f.target = target.transform;
			f.distance = c_followDistance;
			f.height = c_followHeight;
		});
		Scene.Add<BoxCollider>(cameraObject);
		Scene.Add<VisualThemeController>(cameraObject);
		Scene.Add<MapScroller>(scroller, s =>
		{
			Scene.Set(s, "m_target", target);
			Scene.Set(s, "m_mapCamera", camera);
		});
		return camera;
	}

	static VisualThemeLight BuildLight()
	{
		GameObject lightObject = Scene.Node("DirectionalLight");
		lightObject.transform.eulerAngles = new Vector3(50f, -30f, 0f);
		Scene.Add<Light>(lightObject, l => l.type = LightType.Directional);
		Scene.Add<MapShadows>(lightObject);
		return Scene.Add<VisualThemeLight>(lightObject);
	}

	/// <summary>
	/// One theme and one trigger per episode (the triggers are children of VisualThemes, which moves
	/// them onto their gate levels), the sky sphere, the star particles, and the ground and path
	/// whose shared materials take the specular and rim colours.
	/// </summary>
	static VisualThemes BuildThemes(List<int> episodes, int levelCount, VisualThemeLight light, VisualThemeController controller)
	{
		GameObject root = Scene.Node("VisualThemes");
		List<VisualTheme> themes = new List<VisualTheme>();
		List<VisualThemeTrigger> triggers = new List<VisualThemeTrigger>();
		List<Texture> baseTextures = new List<Texture>();
		for (int e = 0; e < episodes.Count; e++)
		{
			Color tint = s_palette[e % s_palette.Length];
			Texture2D baseTexture = Texture("LevelBase" + (e + 1));
			baseTextures.Add(baseTexture);
			themes.Add(Scene.Make<VisualTheme>("Theme" + (e + 1), root.transform, t =>
			{
				Scene.Set(t, "m_backgroundBlendTo", Texture("Sky" + (e + 1)));
				Scene.Set(t, "m_lightColor", Color.Lerp(Color.white, tint, 0.3f));
				Scene.Set(t, "m_specularColor", Color.Lerp(Color.white, tint, 0.5f));
				Scene.Set(t, "m_rimColor", tint);
				Scene.Set(t, "m_starsParticlesStart", Color.Lerp(Color.white, tint, 0.2f));
				Scene.Set(t, "m_starsParticlesEnd", tint);
				Scene.Set(t, "m_levelBaseElementTexture", baseTexture);
			}));
			VisualThemeTrigger trigger = Scene.Make<VisualThemeTrigger>("Trigger" + (e + 1), root.transform);
			Trigger(trigger.gameObject, new Vector3(60f, 60f, 0.5f));
			triggers.Add(trigger);
		}
		Scene.Set(controller, "m_visualThemeTriggers", new List<VisualThemeTrigger>(triggers));

		MeshRenderer sky = Mesh("SkySphere", root.transform, new Vector3(0f, 0f, LevelZ(levelCount / 2)));
		sky.transform.localScale = Vector3.one * 150f;
		sky.sharedMaterial.SetTexture("_BaseMain", themes[0].GetBackgroundBlendToTexture());
		sky.sharedMaterial.SetTexture("_BlendToMain", themes[0].GetBackgroundBlendToTexture());
		sky.sharedMaterial.SetFloat("_Blend", 0f);
		VisualThemeBackground background = Scene.Add<VisualThemeBackground>(sky.gameObject);
		GameObject particles = Scene.Node("StarParticles", root);
		Scene.Add<ParticleSystem>(particles);
		VisualThemeParticleSystem starParticles = Scene.Add<VisualThemeParticleSystem>(particles);

		List<GameObject> elements = new List<GameObject>();
		float length = LevelZ(levelCount + c_nodesPast);
		foreach (string name in new[] { "Ground", "Path" })
		{
			MeshRenderer element = Mesh(name, root.transform, new Vector3(0f, name == "Ground" ? -0.3f : -0.2f, length * 0.5f));
			element.transform.localScale = new Vector3(name == "Ground" ? 40f : 3f, 1f, length);
			element.sharedMaterial.SetColor("_SpecColor", Color.white);
			element.sharedMaterial.SetColor("_RimColor", Color.white);
			elements.Add(element.gameObject);
		}

		Scene.Add<VisualThemesMap>(root, m => Scene.Set(m, "m_themes", baseTextures));
		return Scene.Add<VisualThemes>(root, v =>
		{
			Scene.Set(v, "m_visualThemeTriggers", triggers);
			Scene.Set(v, "m_background", background);
			Scene.Set(v, "m_starParticles", starParticles);
			Scene.Set(v, "m_mainLight", light);
			Scene.Set(v, "m_levelElements", elements);
			Scene.Set(v, "m_themes", themes);
		});
	}

	/// <summary>The avatar manager with the player's avatar, and the friend avatar prefab it spawns.</summary>
	static void BuildAvatars()
	{
		GameObject friend = Engine.NewPrefab("AvatarFriend");
		AvatarSprite friendSprite = Avatar(friend.transform);
		Scene.Add<NewAvatarFriend>(friend, f => Scene.Set(f, "m_avatarSprite", friendSprite));
		friend.AddComponent<SmoothLookAt>();

		GameObject root = Scene.Node("AvatarManager");
		GameObject player = Scene.Node("AvatarPlayer", root);
		AvatarSprite playerSprite = Avatar(player.transform);
		NewAvatarPlayer avatar = Scene.Add<NewAvatarPlayer>(player, p => Scene.Set(p, "m_avatarSprite", playerSprite));
		Scene.Add<AvatarManager>(root, m =>
		{
			Scene.Set(m, "m_friendAvatarPrefab", friend);
			Scene.Set(m, "m_avatarPlayer", avatar);
		});
	}

	static AvatarSprite Avatar(Transform parent)
	{
		GameObject go = Scene.Node("Avatar", parent);
		Scene.Add<SpriteRenderer>(go, r => r.sprite = Scene.BlankSprite);
		return Scene.Add<AvatarSprite>(go);
	}

	/// <summary>The decor: off in the scene, switched on by MapLoader as the map loads.</summary>
	static void BuildDecor()
	{
		GameObject decor = Scene.Node("Decor");
		decor.SetActive(false);
		MeshRenderer water = Mesh("Water", decor.transform, new Vector3(8f, -0.25f, LevelZ(2)));
		water.transform.localScale = new Vector3(8f, 1f, 12f);
		water.sharedMaterial.SetVector("_LightDir", new Vector4(0.3f, -1f, 0.5f, 0f));
		Scene.Add<Water>(water.gameObject);
		Scene.Make<FishJumpController>("FishJump", water.transform, f => Scene.Set(f, "m_randomRotation", true));

		GameObject bird = Scene.Node("Hummingbird", decor);
		bird.transform.position = new Vector3(-6f, 1f, LevelZ(4));
		List<Transform> flowers = new List<Transform>();
		for (int i = 0; i < 3; i++)
		{
			Transform flower = Mesh("Flower" + (i + 1), bird.transform, new Vector3(i * 1.5f - 1.5f, 0.5f, i % 2)).transform;
			flowers.Add(flower);
		}
		Scene.Add<Hummingbird>(bird, h => Scene.Set(h, "m_flowers", flowers));

		MeshRenderer windmill = Mesh("Windmill", decor.transform, new Vector3(-7f, 0f, LevelZ(6)));
		Scene.Add<Animator>(windmill.gameObject);
		Scene.Add<MapAnimationController>(windmill.gameObject);

		Scene.Add<MapLoader>(Scene.Node("MapLoader"), l => l.m_objectToEnable = new[] { decor });
	}

	/// <summary>A trigger box (on the default layer, out of the level taps' way).</summary>
	static void Trigger(GameObject go, Vector3 size)
	{
		Scene.Add<BoxCollider>(go, c =>
		{
			c.isTrigger = true;
			c.size = size;
		});
	}

	/// <summary>A placeholder mesh object with a material of its own name.</summary>
	static MeshRenderer Mesh(string name, Transform parent, Vector3 position)
	{
		GameObject go = Scene.Node(name, parent);
		go.transform.localPosition = position;
		go.AddComponent<MeshFilter>();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = Material(name);
		return renderer;
	}

	static Material Material(string name)
	{
		return new Material(Shader.Find("Mobile/Diffuse")) { name = name };
	}

	static Texture2D Texture(string name)
	{
		return new Texture2D(64, 64) { name = name };
	}
}
