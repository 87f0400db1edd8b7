/*
 * The in-game world, as the game's scene and prefabs would hold it: the stage object with
 * InGameStageOceanRun and its four pool components, the camera, the light, the sound and music
 * managers, the swipe input, and the prefab templates (character, boss fish, items, patterns,
 * backgrounds, effects) kept inactive. The level assets (LevelData, TutoLevel, Sequence,
 * EnvironmentMood) are made in code: thirty levels (five episodes of six), the test level and the
 * three tutorial levels. Art is blank (no meshes); the colliders sit on the layers the code checks.
 * The sea surface (QualityConfigurable), the backgrounds and the effects hold blank level-of-detail
 * children that the graphics quality tier shows and hides.
 * The character and the boss fish carry kinematic rigidbodies, so items meet them but not each
 * other; the layer collision matrix lets the magnet field meet only the pick-ups' sensor boxes.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
	/// <summary>
	/// The gameplay stage. BuildWorld sets it at the start of its stage section, and BuildTutorial
	/// and BuildInGame read it, so both must run after that assignment or they write into or hand
	/// over a null stage.
	/// </summary>
	public static InGameStageOceanRun World;

	/// <summary>
	/// Layer indices looked up by name at the top of BuildWorld. As statics they hold 0 until then,
	/// so BuildCharacter, BuildBossFish and PickUp, which stamp them onto objects, must run after
	/// the lookup.
	/// </summary>
	static int _mainCharacterLayer, _surfLayer, _bossFishLayer, _magneticFieldLayer, _pickUpSensorLayer;

	#region Build
	/// <summary>
	/// The order of steps matters. The layers come first because the item and character builders
	/// read them. The FX templates are built before the items and the character, which reference
	/// them. The items are built before the patterns, whose placeholders point at item prefabs.
	/// World is assigned before BuildTutorial writes into it.
	/// </summary>
	static partial void BuildWorld()
	{
		// LayerMask.NameToLayer returns -1 for a name the project's tag manager does not define,
		// so each of these names must exist as a layer.
		_mainCharacterLayer = LayerMask.NameToLayer("MainCharacter");
		_surfLayer = LayerMask.NameToLayer("Surf");
		_bossFishLayer = LayerMask.NameToLayer("BossFish");
		_magneticFieldLayer = LayerMask.NameToLayer("MagneticField");
		_pickUpSensorLayer = LayerMask.NameToLayer("PickUpSensor");
		// The project's layer collision matrix: the magnet field and the pick-ups' sensors meet only each other.
		for(int layer = 0; layer < 32; ++layer)
		{
			// Each IgnoreLayerCollision call sets one symmetric pair. Over the 32 layers, the
			// field ignores every layer except the sensor's, including its own layer, so two
			// fields never meet. For example, when layer equals _pickUpSensorLayer, the third
			// argument is false and that pair is enabled.
			Physics.IgnoreLayerCollision(_magneticFieldLayer, layer, layer != _pickUpSensorLayer);
			// This is the mirror call for the sensor layer. When layer equals _magneticFieldLayer
			// it passes false again, which re-enables the same field–sensor pair that the line
			// above enabled. The call also disables sensor–sensor contacts, so neighbouring
			// pick-ups' wide boxes do not meet each other.
			Physics.IgnoreLayerCollision(_pickUpSensorLayer, layer, layer != _magneticFieldLayer);
		}

		Active<InputStateMachine>("InputStateMachine");
		Active<InputController>("InputController");
		// The camera is built before the sound manager because BuildCamera adds the AudioListener
		// that the sound manager is handed next.
		MainCameraOceanRun camera = BuildCamera();
		BuildSoundManager(camera.GetComponent<AudioListener>());
		BuildMusicManager();

		World = Active<InGameStageOceanRun>("InGameStageOceanRun");
		GameObject world = World.gameObject;
		// The four pool components sit on the stage object itself. Each one is filled below by its
		// own builder: fx here, then BuildBackgrounds, BuildItems and BuildPatterns.
		FxPools fxPools = world.AddComponent<FxPools>();
		BackgroundPools backgroundPools = world.AddComponent<BackgroundPools>();
		PopulationPools populationPools = world.AddComponent<PopulationPools>();
		PatternPools patternPools = world.AddComponent<PatternPools>();

		// These two FX templates are shared. The same objects go into the FX pools here, into
		// every pick-up and obstacle's collision effects, and into BuildCharacter, so all of them
		// refer to one prefab per effect.
		GameObject fxPickUp = FxTemplate("FxPickUp");
		GameObject fxBreak = FxTemplate("FxBreak");
		// There are eight instances of each effect, so at most eight pick-up or break effects of
		// one kind can come from the pool at a time.
		Scene.Set(fxPools, "_fxPools", new List<Pool> { MakePool(fxPickUp, 8), MakePool(fxBreak, 8) });

		BuildBackgrounds(backgroundPools);
		Items items = BuildItems(populationPools, fxPickUp, fxBreak);
		Patterns patterns = BuildPatterns(patternPools, items);

		// Each mood is built from a fog colour and an ambient colour. Episode 1's mood also serves
		// the test level and the three tutorial levels. Episode 2's mood serves levels 7 to 30.
		EnvironmentMood moodEpisode1 = Mood("MoodEpisode1", new Color(0.1f, 0.4f, 0.6f), new Color(0.3f, 0.5f, 0.6f));
		EnvironmentMood moodEpisode2 = Mood("MoodEpisode2", new Color(0.05f, 0.2f, 0.4f), new Color(0.2f, 0.3f, 0.5f));
		// BuildLevels returns 30 LevelData assets. The stage receives the whole list as _levels.
		Scene.Set(World, "_levels", BuildLevels(moodEpisode1, moodEpisode2));
		// The test level has loop index 0, at most 2 objectives, power-ups from 5 with a 20
		// forbidden span, and one sequence of length 400 over pattern levels 1–2 that allows all
		// twelve element types. Its live key "Game.Levels.Level0" is also the key BuildLevels
		// gives Level1, because that loop uses i and not i + 1.
		Scene.Set(World, "_testLevel", Level<LevelData>("TestLevel", "Game.Levels.Level0", moodEpisode1, 0, 2, 5f, 20f,
			SequenceAsset("TestSequence", 400f, 1f, 1, 2, BackgroundPools.EBackgroundType.SAND, false, 10f, 5f, 15f, patterns.AllTypes)));
		// BuildTutorial writes its three levels straight into World, so it must come after the
		// assignment at the top of this stage section.
		BuildTutorial(moodEpisode1);

		Scene.Set(World, "_mainCharacterPrefab", BuildCharacter(fxPickUp));
		// The boss fish prefab is built after the layers are read, like the character, because it
		// is stamped with _bossFishLayer.
		Scene.Set(World, "_bossFishPrefab", BuildBossFish());
		Scene.Set(World, "_mainCamera", camera);
		Scene.Set(World, "_mainLight", BuildLight(world.transform));
		// Each BlankMaterial call makes a new Material, so the sea surface, the boss fish and the
		// fake-lit list each get their own instance.
		Scene.Set(World, "_seaSurfaceMaterial", BlankMaterial("SeaSurface"));
		Scene.Set(World, "_bossFishMaterial", BlankMaterial("BossFish"));
		// The light cookie and caustics textures are 1×1 Texture2D objects made in code.
		Scene.Set(World, "_lightCookie", new Texture2D(1, 1));
		Scene.Set(World, "_lightCaustics", new Texture2D(1, 1));
		Scene.Set(World, "_fakeLitMaterials", new List<Material> { BlankMaterial("FakeLit") });
		// The end-of-tutorial popup is built last. It is an inactive template with an OK button
		// wired to its own root.
		Scene.Set(World, "_endTutorialPopup", BuildEndTutorialPopup());
	}

	/// <summary>The compound's gameplay stage; its HUD stages are filled by the in-game menus part.</summary>
	static partial void BuildInGame(CoumpoundInGameStageOceansRun compound)
	{
		// This hands over the World set by BuildWorld, so BuildWorld must have run first or the
		// compound receives null.
		Scene.Set(compound, "_gameplayStage", World);
	}
	#endregion

	#region Managers
	static MainCameraOceanRun BuildCamera()
	{
		// MainCameraOceanRun's object is given a Camera and an AudioListener here. The listener is
		// what BuildWorld then passes to the sound manager.
		MainCameraOceanRun camera = Active<MainCameraOceanRun>("MainCamera");
		camera.gameObject.AddComponent<Camera>();
		camera.gameObject.AddComponent<AudioListener>();
		return camera;
	}

	static void BuildSoundManager(AudioListener listener)
	{
		OceanRunSoundManager manager = Active<OceanRunSoundManager>("OceanRunSoundManager");
		GameObject source = Scene.Object("AudioSourceTemplate");
		// The template's AudioSource has playOnAwake off, so the 16 pooled copies stay silent
		// until the manager plays them. Each copy also carries its own reverb filter.
		source.AddComponent<AudioSource>().playOnAwake = false;
		source.AddComponent<AudioReverbFilter>();
		Scene.Set(manager, "_audioSourcePool", MakePool(source, 16));
		Scene.Set(manager, "_listener", listener);
		// The two ambiance sources loop, with 30 s and 10 s clips. They are direct children of the
		// manager, outside the 16-source pool.
		Scene.Set(manager, "_ambianceNormalAudioSource", Source("AmbianceNormal", manager.transform, Sound("AmbianceNormal", 30f), true));
		Scene.Set(manager, "_ambianceTorpedoAudioSource", Source("AmbianceTorpedo", manager.transform, Sound("AmbianceTorpedo", 10f), true));
	}

	static void BuildMusicManager()
	{
		MusicManager manager = Active<MusicManager>("MusicManager");
		Scene.Set(manager, "_menuMusicAudioSource", Source("MenuMusic", manager.transform, Sound("MenuMusic", 60f), true));
		// Only this source is built non-looping: the 20 s in-game clip plays once. The 60 s
		// InGameMusicLoop source below loops.
		Scene.Set(manager, "_inGameMusicAudioSource", Source("InGameMusic", manager.transform, Sound("InGameMusic", 20f), false));
		Scene.Set(manager, "_inGameMusicLoopAudioSource", Source("InGameMusicLoop", manager.transform, Sound("InGameMusicLoop", 60f), true));
		Scene.Set(manager, "_loadingMusicAudioSource", Source("LoadingMusic", manager.transform, Sound("LoadingMusic", 30f), true));
	}

	static AudioSource Source(string name, Transform parent, AudioClip clip, bool loop)
	{
		// Source makes an active child at the parent's origin. It leaves playOnAwake off so
		// nothing sounds until a manager calls Play, then sets the clip and the loop flag.
		AudioSource source = Child(name, parent, Vector3.zero).AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = clip;
		source.loop = loop;
		return source;
	}

	static MainLightOceanRun BuildLight(Transform world)
	{
		// The main light sits 30 up and 5 back from the stage origin, as a child of the stage.
		GameObject lightObject = Child("MainLight", world, new Vector3(0f, 30f, -5f));
		lightObject.AddComponent<Light>();
		MainLightOceanRun light = lightObject.AddComponent<MainLightOceanRun>();
		// The shaft template is made with Scene.Object and not Child, so it is not parented under
		// the light. Ten copies of it are pooled for the light.
		GameObject shaft = Scene.Object("LightShaft");
		MeshRenderer shaftRenderer = shaft.AddComponent<MeshRenderer>();
		shaftRenderer.material = BlankMaterial("LightShaft");
		shaft.AddComponent<LightShaft>().lightShaftRenderer = shaftRenderer;
		Scene.Set(light, "_lightShaftsPool", MakePool(shaft, 10));
		// The curve maps a normalised distance to alpha, from 1 at 0 down to 0 at 1. For example,
		// a distance of 0.25 gives an alpha of 0.75.
		Scene.Set(light, "_alphaByDistance", AnimationCurve.Linear(0f, 1f, 1f, 0f));
		// The sea surface sits at y 17 under the stage. Its QualityConfigurable holds five detail
		// children, and the light keeps its transform.
		GameObject seaSurface = Child("SeaSurface", world, new Vector3(0f, 17f, 0f));
		Scene.Set(seaSurface.AddComponent<QualityConfigurable>(), "_levelQualities", LevelsOfDetail("SeaSurface", seaSurface.transform));
		Scene.Set(light, "_seaSurfaceTransform", seaSurface.transform);
		return light;
	}

	/// <summary>The end-of-tutorial message: a title, a text and an OK button that closes it.</summary>
	static ConfirmPopup BuildEndTutorialPopup()
	{
		// The root comes from Scene.Object and is not activated here, while its three children go
		// through Child and are active in themselves.
		GameObject root = Scene.Object("EndTutorialPopup");
		ConfirmPopup popup = root.AddComponent<ConfirmPopup>();
		Scene.Set(popup, "titleLabel", Child("Title", root.transform, Vector3.zero).AddComponent<UILabelValbezo>());
		Scene.Set(popup, "descLabel", Child("Description", root.transform, Vector3.zero).AddComponent<UILabelValbezo>());
		// The OK button gets a collider and a UIButtonMessage but no UIButton component. Its click
		// sends OnClickOk to the popup's root object, where ConfirmPopup sits.
		GameObject ok = Child("ButtonOk", root.transform, Vector3.zero);
		ok.AddComponent<BoxCollider>();
		UIButtonMessage message = ok.AddComponent<UIButtonMessage>();
		message.target = root;
		message.functionName = "OnClickOk";
		return popup;
	}
	#endregion

	#region Character and boss fish
	static MainCharacterOceanRun BuildCharacter(GameObject fxPickUp)
	{
		GameObject root = Scene.Object("MainCharacter");
		root.layer = _mainCharacterLayer;
		// A kinematic rigidbody lets the root's child colliders act as one compound that moves by
		// transform and still raises trigger contacts with items.
		root.AddComponent<Rigidbody>().isKinematic = true;
		MainCharacterOceanRun character = root.AddComponent<MainCharacterOceanRun>();
		Transform t = root.transform;

		// Standing, the body spans y 0.1 to 1.9; crouched (laid along z, lowered to 0.5) it spans y 0.1 to 0.9.
		GameObject body = Child("BodyCollision", t, Vector3.up, _mainCharacterLayer);
		// The capsule is centred at y 1 (Vector3.up): 1 ± 1.8/2 gives the span of 0.1 to 1.9.
		CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
		capsule.radius = 0.4f;
		capsule.height = 1.8f;
		// The surf box sits on its own layer at y 0.1 with height 0.2, so it spans y 0 to 0.2,
		// just under the body's lowest point.
		GameObject surf = Child("Surf", t, new Vector3(0f, 0.1f, 0f), _surfLayer);
		surf.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.2f, 1f);
		// The torpedo object starts inactive on the character layer. It is handed to the feedback
		// component as _torpille below.
		GameObject torpedo = Child("Torpedo", t, new Vector3(0f, 0.5f, 0f), _mainCharacterLayer);
		torpedo.SetActive(false);

		GameObject model = Child("Model", t, Vector3.zero);
		Animation animation = model.AddComponent<Animation>();
		// All idle clips last 2 s and play once, including the danger idle.
		foreach(string idle in new[] { "Anim_Idle01", "Anim_Idle02", "Anim_Idle03", "Anim_Idle04_danger" })
			AddClip(animation, idle, 2f, WrapMode.Once);
		// Jump and crouch each have an in, a looping idle and an out clip: 0.5 s, 1 s looping,
		// then 0.3 s.
		AddClip(animation, "Anim_Jump_In", 0.5f, WrapMode.Once);
		AddClip(animation, "Anim_Jump_Idle", 1f, WrapMode.Loop);
		AddClip(animation, "Anim_Jump_Out", 0.3f, WrapMode.Once);
		AddClip(animation, "Anim_Roll_Low_In", 0.5f, WrapMode.Once);
		AddClip(animation, "Anim_Roll_Low_Idle", 1f, WrapMode.Loop);
		AddClip(animation, "Anim_Roll_Low_Out", 0.3f, WrapMode.Once);
		// The six lane-change clips, on the ground, jumping or rolling, share 0.6 s and play once.
		foreach(string side in new[] { "Anim_Left", "Anim_Right", "Anim_Jump_Left", "Anim_Jump_Right", "Anim_Roll_Left_Low", "Anim_Roll_Right_Low" })
			AddClip(animation, side, 0.6f, WrapMode.Once);
		AddClip(animation, "Anim_Hit_Small_Obstacle", 0.5f, WrapMode.Once);
		foreach(string death in new[] { "Anim_Hit_Low_Death_In", "Anim_Hit_Medium_Death_In", "Anim_Hit_High_Death_In" })
			AddClip(animation, death, 0.6f, WrapMode.Once);
		AddClip(animation, "Anim_Hit_Idle", 0.5f, WrapMode.Once);
		AddClip(animation, "Anim_Hit_Out", 0.5f, WrapMode.Once);
		AddClip(animation, "Anim_Hit_High_Death", 1f, WrapMode.Once);
		AddClip(animation, "Anim_Hit_Small_Death", 1f, WrapMode.Once);
		MainCharacterAnimation characterAnimation = model.AddComponent<MainCharacterAnimation>();
		// The anchor heights fall inside the standing body span of 0.1 to 1.9: head at 1.71, torso
		// at 1.05, legs at 0.5.
		Transform head = Child("Head", t, new Vector3(0f, 1.71f, 0f)).transform;
		Transform torso = Child("Torso", t, new Vector3(0f, 1.05f, 0f)).transform;
		Transform legs = Child("Legs", t, new Vector3(0f, 0.5f, 0f)).transform;
		Scene.Set(characterAnimation, "_characterAnimation", animation);
		// The torso is the mix transform handed to MainCharacterAnimation.
		Scene.Set(characterAnimation, "_mixTransform", torso);

		// The field sits at the character's origin on the magnet layer, so by the matrix it meets
		// only pick-up sensor boxes.
		GameObject field = Child("MagneticField", t, Vector3.zero, _magneticFieldLayer);
		SphereCollider fieldSphere = field.AddComponent<SphereCollider>();
		fieldSphere.isTrigger = true;
		fieldSphere.radius = 0.3f;
		// The trigger starts disabled. Once enabled, its radius of 0.3 reaches a sensor box of
		// 13×0.5×12 centred at a pick-up's root. For example, a pick-up up to 6.5 + 0.3 = 6.8 to
		// the side counts as in range.
		fieldSphere.enabled = false;
		CharacterMagneticField magneticField = field.AddComponent<CharacterMagneticField>();
		Scene.Set(magneticField, "_mainCharacterTransform", t);
		// The magnet particle effect is placed at y 1 under the field.
		Scene.Set(magneticField, "_magnetFxs", new List<ParticleSystem> { Child("MagnetFx", field.transform, Vector3.up).AddComponent<ParticleSystem>() });

		GameObject shield = Child("Shield", t, Vector3.up);
		CharacterShield characterShield = shield.AddComponent<CharacterShield>();
		Scene.Set(characterShield, "_shieldFxs", new List<ParticleSystem> { Child("ShieldFx", shield.transform, Vector3.zero).AddComponent<ParticleSystem>() });
		Scene.Set(characterShield, "_shieldEndFxs", new List<ParticleSystem> { Child("ShieldEndFx", shield.transform, Vector3.zero).AddComponent<ParticleSystem>() });

		GameObject feedback = Child("Feedback", t, Vector3.zero);
		CharacterMiscFeedback miscFeedback = feedback.AddComponent<CharacterMiscFeedback>();
		Scene.Set(miscFeedback, "_surf", surf);
		// The torpedo child made above is the object the feedback component toggles.
		Scene.Set(miscFeedback, "_torpille", torpedo);
		Scene.Set(miscFeedback, "_baseTrail", Child("BaseTrail", feedback.transform, Vector3.zero).AddComponent<ParticleSystem>());
		Scene.Set(miscFeedback, "_torpedoTrail", Child("TorpedoTrail", feedback.transform, Vector3.zero).AddComponent<ParticleSystem>());
		Scene.Set(miscFeedback, "_additiveHitTrail", Child("HitTrail", feedback.transform, Vector3.zero).AddComponent<ParticleSystem>());
		Scene.Set(miscFeedback, "_torpedoIn", Child("TorpedoIn", feedback.transform, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(miscFeedback, "_torpedoOut", Child("TorpedoOut", feedback.transform, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(miscFeedback, "_hitFx", Child("HitFx", feedback.transform, Vector3.zero).AddComponent<SimpleFx>());
		// Each BlankMaterial call makes a new Material, so the torpedo gets its own instance.
		Scene.Set(miscFeedback, "_torpedoMaterial", BlankMaterial("Torpedo"));

		Scene.Set(character, "_magneticFieldObject", magneticField);
		Scene.Set(character, "_shieldObject", characterShield);
		Scene.Set(character, "_characterAnimation", characterAnimation);
		Scene.Set(character, "_characterBodyCollision", body.transform);
		Scene.Set(character, "_miscFeedback", miscFeedback);
		Scene.Set(character, "_headTransform", head);
		Scene.Set(character, "_torsoTransform", torso);
		Scene.Set(character, "_legsTransform", legs);
		// Lane switching takes its sound from a list of two 0.3 s clips.
		Scene.Set(character, "_soundSwitchLaneList", new List<AudioClip> { Sound("SwitchLane1", 0.3f), Sound("SwitchLane2", 0.3f) });
		Scene.Set(character, "_soundJump", Sound("Jump", 0.4f));
		Scene.Set(character, "_soundCrouch", Sound("Crouch", 0.4f));
		Scene.Set(character, "_soundLand", Sound("Land", 0.3f));
		// Death has the longest character sound at 1 s. Each hit sound is 0.5 s.
		Scene.Set(character, "_soundDie", Sound("Die", 1f));
		Scene.Set(character, "_soundHit1", Sound("Hit1", 0.5f));
		Scene.Set(character, "_soundHit2", Sound("Hit2", 0.5f));
		return character;
	}

	static BossFish BuildBossFish()
	{
		GameObject root = Scene.Object("BossFish");
		root.layer = _bossFishLayer;
		root.AddComponent<Rigidbody>().isKinematic = true;
		// The boss fish's 3×3×6 box is not a trigger. It sits on the boss-fish layer with a
		// kinematic rigidbody.
		root.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 6f);
		Animation animation = root.AddComponent<Animation>();
		AddClip(animation, "Anim_Idle", 2f, WrapMode.Once);
		AddClip(animation, "Anim_Attack", 1f, WrapMode.Once);
		AddClip(animation, "Anim_Die", 1.5f, WrapMode.Once);
		BossFish fish = root.AddComponent<BossFish>();
		Scene.Set(fish, "_animation", animation);
		// The offset of −4 on z puts the fish 4 units behind the character on the run axis.
		Scene.Set(fish, "_baseOffsetFromCharacter", new Vector3(0f, 0f, -4f));
		Scene.Set(fish, "_disappearFX", Child("DisappearFx", root.transform, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(fish, "_soundBossFishAppear", Sound("BossFishAppear", 1f));
		Scene.Set(fish, "_soundBossFishFailed", Sound("BossFishFailed", 1f));
		Scene.Set(fish, "_eatPlayerSound", Sound("BossFishEat", 1f));
		// The x curve eases from 0 to 1. The y curve rises to 1 at the halfway point and falls
		// back to 0 at the end, so for example t = 0.5 gives y = 1.
		Scene.Set(fish, "_apparitionX", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		// The y curve's three keys trace an arc: 0 at the start, 1 at 0.5, 0 at 1.
		Scene.Set(fish, "_apparitionY", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
		return fish;
	}
	#endregion

	#region Items
	/// <summary>The item prefabs of the population pools.</summary>
	class Items
	{
		/// <summary>
		/// These are pick-up roots as returned by PickUp, so each field refers to the root carrying
		/// the sensor box, not to the child with the PickUpItem.
		/// </summary>
		public GameObject SeaHorse, GoldenSeaHorse, MegaSeaHorse, Magnet, Boost, Shield, PuzzlePiece, Life, Doubler, StarterSpeed;
		/// <summary>
		/// These are obstacle and helper roots. Each carries its trigger and item component
		/// directly on the root.
		/// </summary>
		public GameObject StoneBlock, StoneWallLow, StoneArchway, Urchin, SwordFish, Clam;
	}

	static Items BuildItems(PopulationPools pools, GameObject fxPickUp, GameObject fxBreak)
	{
		Items items = new Items();
		// Every pick-up shares fxPickUp and plays it on the character (FxInfo with true).
		items.SeaHorse = PickUp("SeaHorse", PickUpItem.EPickUp.SEA_HORSE, fxPickUp);
		items.GoldenSeaHorse = PickUp("GoldenSeaHorse", PickUpItem.EPickUp.GOLDEN_SEA_HORSE, fxPickUp);
		items.MegaSeaHorse = PickUp("MegaSeaHorse", PickUpItem.EPickUp.MEGA_SEA_HORSE, fxPickUp);
		items.Magnet = PickUp("PowerUpMagnet", PickUpItem.EPickUp.POWERUP_MAGNET, fxPickUp);
		items.Boost = PickUp("PowerUpBoost", PickUpItem.EPickUp.POWERUP_BOOST, fxPickUp);
		items.Shield = PickUp("PowerUpShield", PickUpItem.EPickUp.POWERUP_INVULNERABILITY, fxPickUp);
		items.PuzzlePiece = PickUp("PuzzlePiece", PickUpItem.EPickUp.OBJECTIVE, fxPickUp);
		items.Life = PickUp("LifeShell", PickUpItem.EPickUp.LIFE, fxPickUp);
		items.Doubler = PickUp("StarterDoubler", PickUpItem.EPickUp.STARTER_SCORE_MULTIPLIER, fxPickUp);
		items.StarterSpeed = PickUp("StarterSpeed", PickUpItem.EPickUp.STARTER_SPEED, fxPickUp);
		// A blocking rock fills a lane; the low wall is jumped; the archway's bar is crouched under.
		items.StoneBlock = Obstacle("StoneBlock", ObstacleItem.EObstacle.KILL, new Vector3(0f, 1.5f, 0f), new Vector3(2f, 3f, 1f), fxBreak);
		// The low wall spans y 0 to 1. The standing body, 0.1 to 1.9, overlaps it, so the runner
		// must jump it.
		items.StoneWallLow = Obstacle("StoneWallLow", ObstacleItem.EObstacle.KILL, new Vector3(0f, 0.5f, 0f), new Vector3(2.6f, 1f, 1f), fxBreak);
		// The archway bar is 2.45 ± 1.25, so it spans y 1.2 to 3.7. A crouched body (0.1 to 0.9)
		// passes under it and a standing one (up to 1.9) does not.
		items.StoneArchway = Obstacle("StoneArchway", ObstacleItem.EObstacle.KILL, new Vector3(0f, 2.45f, 0f), new Vector3(2.6f, 2.5f, 1f), fxBreak);
		// The urchin uses the HIT type where every other obstacle here uses KILL.
		items.Urchin = Obstacle("Urchin", ObstacleItem.EObstacle.HIT, new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 1f), fxBreak);
		items.SwordFish = Obstacle("SwordFish", ObstacleItem.EObstacle.KILL, new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 2f), fxBreak);
		// Only the swordfish gets MovingItem and the three named clips: idle looping, a 0.5 s
		// one-shot when it sees the character, and a looping swim.
		MovingItem moving = items.SwordFish.AddComponent<MovingItem>();
		Animation swim = items.SwordFish.AddComponent<Animation>();
		AddClip(swim, "SwordFish_Idle", 1f, WrapMode.Loop);
		AddClip(swim, "SwordFish_See", 0.5f, WrapMode.Once);
		AddClip(swim, "SwordFish_Swim", 1f, WrapMode.Loop);
		Scene.Set(moving, "_animationController", swim);
		Scene.Set(moving, "_idleAnimationName", "SwordFish_Idle");
		Scene.Set(moving, "_seeCharacterAnimationName", "SwordFish_See");
		Scene.Set(moving, "_swimmingAnimationName", "SwordFish_Swim");
		items.Clam = BuildClam();

		// Sea horses have the largest pool, 60, since rows of up to eight fill most patterns. The
		// starter items get 2 each.
		Scene.Set(pools, "_populationsPools", new List<Pool>
		{
			MakePool(items.SeaHorse, 60), MakePool(items.GoldenSeaHorse, 10), MakePool(items.MegaSeaHorse, 4),
			MakePool(items.StoneBlock, 16), MakePool(items.StoneWallLow, 16), MakePool(items.StoneArchway, 16),
			MakePool(items.Urchin, 10), MakePool(items.SwordFish, 4), MakePool(items.Clam, 6),
			MakePool(items.Doubler, 2), MakePool(items.StarterSpeed, 2),
		});
		// The three power-ups go into a separate list of pools, two instances each.
		Scene.Set(pools, "_powerUpPopulationsPools", new List<Pool> { MakePool(items.Magnet, 2), MakePool(items.Boost, 2), MakePool(items.Shield, 2) });
		Scene.Set(pools, "_objectivePool", MakePool(items.PuzzlePiece, 2));
		Scene.Set(pools, "_lifePool", MakePool(items.Life, 2));
		// Gated spawns fall back to a sea horse, or to a mega sea horse once their limit is reached.
		Scene.Set(pools, "_defaultPopulationForConditionalPools", MakePool(items.SeaHorse, 12));
		Scene.Set(pools, "_megaDefaultPopulationForConditionalPools", MakePool(items.MegaSeaHorse, 6));
		return items;
	}

	/// <summary>
	/// A pick-up: the root carries the magnet's sensor box and the pool's handle; the child carries
	/// the item and its own trigger at body height.
	/// </summary>
	static GameObject PickUp(string name, PickUpItem.EPickUp type, GameObject fx)
	{
		// The root is on the sensor layer and its box is not a trigger. The magnet's trigger
		// sphere still raises trigger events against it, since one of the two colliders is a
		// trigger.
		GameObject root = Scene.Object(name);
		root.layer = _pickUpSensorLayer;
		BoxCollider sensor = root.AddComponent<BoxCollider>();
		// The sensor box is 13 wide, 0.5 high and 12 deep, centred at the root, so it spans y
		// −0.25 to 0.25 and x ±6.5.
		sensor.size = new Vector3(13f, 0.5f, 12f);
		GameObject child = Child("Item", root.transform, Vector3.zero);
		BoxCollider box = child.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// The item trigger keeps the default size of 1 and is centred at y 1, so it spans y 0.5 to
		// 1.5 and overlaps the standing body.
		box.center = Vector3.up;
		PickUpItem item = child.AddComponent<PickUpItem>();
		Scene.Set(item, "_pickUpType", type);
		Scene.Set(item, "_collisionSound", Sound(name + "Picked", 0.3f));
		Scene.Set(item, "_onCollisionFxPrefabs", new List<AbstractCollisionItem.SimpleFxInfo> { FxInfo(fx, true) });
		// The Model child is what collision disables, so the picked item stops showing while its
		// root stays with the pool.
		Scene.Set(item, "_disableOnCollision", new List<GameObject> { Child("Model", child.transform, Vector3.up) });
		return root;
	}

	static GameObject Obstacle(string name, ObstacleItem.EObstacle type, Vector3 center, Vector3 size, GameObject fx)
	{
		// Obstacles have a single root carrying both the trigger box and the ObstacleItem. Unlike
		// PickUp, no layer is assigned to it here.
		GameObject root = Scene.Object(name);
		BoxCollider box = root.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = center;
		box.size = size;
		ObstacleItem item = root.AddComponent<ObstacleItem>();
		Scene.Set(item, "_obstacleType", type);
		// The sound names are derived from the prefab name, for example "StoneBlockHit" and
		// "StoneBlockBroken".
		Scene.Set(item, "_collisionSound", Sound(name + "Hit", 0.5f));
		Scene.Set(item, "_destroyedByCharacterSound", Sound(name + "Broken", 0.5f));
		Scene.Set(item, "_onCollisionFxPrefabs", new List<AbstractCollisionItem.SimpleFxInfo> { FxInfo(fx, false) });
		Scene.Set(item, "_disableOnCollision", new List<GameObject>());
		return root;
	}

	static GameObject BuildClam()
	{
		GameObject root = Scene.Object("Clam");
		BoxCollider box = root.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// The clam trigger is 1.5×0.5×1.5 and spans y 0 to 0.5. The helper position of 0.5 sits on
		// top of it.
		box.center = new Vector3(0f, 0.25f, 0f);
		box.size = new Vector3(1.5f, 0.5f, 1.5f);
		Animation animation = root.AddComponent<Animation>();
		AddClip(animation, "Clam_Idle", 1f, WrapMode.Once);
		AddClip(animation, "Clam_Bounce", 0.5f, WrapMode.Once);
		HelperItem helper = root.AddComponent<HelperItem>();
		Scene.Set(helper, "_helperType", HelperItem.EHelper.CLAM);
		Scene.Set(helper, "_helperLocalPosition", new Vector3(0f, 0.5f, 0f));
		Scene.Set(helper, "_animation", animation);
		Scene.Set(helper, "_idleAnimationName", "Clam_Idle");
		Scene.Set(helper, "_collisionAnimationName", "Clam_Bounce");
		// Bounce sounds are picked from a list of two clips.
		Scene.Set(helper, "_audioClipByJumpMultiplier", new List<AudioClip> { Sound("ClamBounce1", 0.4f), Sound("ClamBounce2", 0.4f) });
		// The clam has an empty list of collision effects, where pick-ups and obstacles each get
		// one.
		Scene.Set(helper, "_onCollisionFxPrefabs", new List<AbstractCollisionItem.SimpleFxInfo>());
		return root;
	}

	/// <summary>
	/// This fills a SimpleFxInfo with the effect prefab and whether it plays on the character: true
	/// for pick-ups, false for obstacles.
	/// </summary>
	static AbstractCollisionItem.SimpleFxInfo FxInfo(GameObject fx, bool onCharacter)
	{
		AbstractCollisionItem.SimpleFxInfo info = new AbstractCollisionItem.SimpleFxInfo();
		info.fx = fx;
		info.playOnCharacter = onCharacter;
		return info;
	}

	static GameObject FxTemplate(string name)
	{
		GameObject fx = Scene.Object(name);
		// A detail kept from the NormalPlus tier up: below it the effect destroys it when it wakes.
		Scene.Set(fx.AddComponent<SimpleFx>(), "_staticElementAtStart", new[] { Scene.Nested(typeof(SimpleFx), "StaticFxElement", "_go", Child(name + "Detail", fx.transform, Vector3.zero),
			"_minimumConfigRequirement", Valbezo.QualityConfig.NormalPlusConfig, "_notGoodBehavior", "DESTROY_GAME_OBJECT") });
		return fx;
	}
	#endregion

	#region Patterns
	/// <summary>The pattern pools' prefabs; levels 1 and 2 serve the levels, 10 and up the tutorial.</summary>
	class Patterns
	{
		/// <summary>
		/// These are the twelve element types used by the patterns below. The test level's sequence
		/// allows exactly this set.
		/// </summary>
		public Pattern.EPatternElementType[] AllTypes;
	}

	static Patterns BuildPatterns(PatternPools pools, Items items)
	{
		// The lanes are 3 apart: x −3, 0 and 3. Across hard-codes the same three values.
		const float L = -3f, C = 0f, R = 3f;
		Pattern.EPatternElementType horse = Pattern.EPatternElementType.PICKUP_SEAHORSE;
		Pattern.EPatternElementType block = Pattern.EPatternElementType.OBSTACLE_STONE_BLOCK;
		Pattern.EPatternElementType wall = Pattern.EPatternElementType.OBSTACLE_STONE_WALL_LOW;
		Pattern.EPatternElementType arch = Pattern.EPatternElementType.OBSTACLE_STONE_ARCHWAY;
		Pattern.EPatternElementType urchin = Pattern.EPatternElementType.OBSTACLE_URCHIN;
		Pattern.EPatternElementType sword = Pattern.EPatternElementType.OBSTACLE_SWORDFISH;
		Pattern.EPatternElementType clam = Pattern.EPatternElementType.HELPER_CLAM;
		Pattern.EPatternElementType objective = Pattern.EPatternElementType.PICKUP_OBJECTIVE;
		Pattern.EPatternElementType life = Pattern.EPatternElementType.PICKUP_LIFE;
		Pattern.EPatternElementType magnet = Pattern.EPatternElementType.POWERUP_MAGNET;
		Pattern.EPatternElementType boost = Pattern.EPatternElementType.POWERUP_BOOST;
		Pattern.EPatternElementType shield = Pattern.EPatternElementType.POWERUP_SHIELD;
		Patterns patterns = new Patterns();
		// The order of AllTypes is only that of this array, not of the enum.
		patterns.AllTypes = new[] { horse, block, wall, arch, urchin, sword, clam, objective, life, magnet, boost, shield };

		// The pattern's level is what a sequence's min and max pattern levels select on. Levels
		// 1–2 serve the episodes, and 11, 12, 21, 22, 31, 32 and 40 pair one-to-one with the
		// tutorial sequences.
		pools.patternPools = new List<Pool>
		{
			MakePool(PatternTemplate("SeaHorsesCenter", 30f, 1, new[] { horse }, Row(items.SeaHorse, C, 2f, 6), items.GoldenSeaHorse, At(C, 0f, 26f)), 6),
			MakePool(PatternTemplate("SeaHorsesLeft", 30f, 1, new[] { horse }, Row(items.SeaHorse, L, 2f, 6), items.GoldenSeaHorse, At(L, 0f, 26f)), 4),
			MakePool(PatternTemplate("SeaHorsesRight", 30f, 1, new[] { horse }, Row(items.SeaHorse, R, 2f, 6), items.GoldenSeaHorse, At(R, 0f, 26f)), 4),
			MakePool(PatternTemplate("BlockCenter", 30f, 1, new[] { block, horse }, items.StoneBlock, At(C, 0f, 20f), Row(items.SeaHorse, L, 10f, 4)), 4),
			MakePool(PatternTemplate("LowWall", 30f, 1, new[] { wall, horse }, Across(items.StoneWallLow, 20f), Row(items.SeaHorse, C, 2f, 3)), 4),
			MakePool(PatternTemplate("Archway", 30f, 1, new[] { arch, horse }, Across(items.StoneArchway, 20f), Row(items.SeaHorse, R, 2f, 3)), 4),
			MakePool(PatternTemplate("Urchins", 30f, 1, new[] { urchin, horse }, items.Urchin, At(C, 0f, 10f), items.Urchin, At(L, 0f, 22f), Row(items.SeaHorse, R, 6f, 4)), 4),
			MakePool(PatternTemplate("ClamJump", 30f, 1, new[] { clam, horse }, items.Clam, At(C, 0f, 8f), Row(items.SeaHorse, C, 14f, 3, 4f)), 4),
			MakePool(PatternTemplate("PowerUp", 30f, 1, new[] { magnet, boost, shield, horse },
				new[] { items.Magnet, items.Boost, items.Shield }, At(C, 0f, 5f), Row(items.SeaHorse, L, 10f, 5), Row(items.SeaHorse, R, 10f, 5)), 3),
			MakePool(PatternTemplate("PuzzlePiece", 30f, 1, new[] { objective, horse }, items.PuzzlePiece, At(C, 0f, 15f), Row(items.SeaHorse, L, 6f, 4)), 3),
			MakePool(PatternTemplate("Life", 30f, 1, new[] { life, horse }, items.Life, At(R, 0f, 15f), Row(items.SeaHorse, C, 6f, 4)), 3),
			MakePool(PatternTemplate("BlockSides", 30f, 2, new[] { block, horse }, items.StoneBlock, At(L, 0f, 20f), items.StoneBlock, At(R, 0f, 20f), Row(items.SeaHorse, C, 6f, 5)), 4),
			MakePool(PatternTemplate("SwordFish", 40f, 2, new[] { sword, horse }, items.SwordFish, At(R, 0f, 35f), Row(items.SeaHorse, C, 6f, 6)), 3),
			// The tutorial: each lesson stops the runner 23 units after z 21 and 81 before an obstacle at 50 and 110.
			MakePool(PatternTemplate("TutoLeftRight", 150f, 11, new[] { block, horse }, items.StoneBlock, At(C, 0f, 50f), Row(items.SeaHorse, L, 54f, 4), items.StoneBlock, At(L, 0f, 110f)), 2),
			MakePool(PatternTemplate("TutoLeftRightFree", 60f, 12, new[] { block, horse }, items.StoneBlock, At(C, 0f, 30f), Row(items.SeaHorse, L, 34f, 3), Row(items.SeaHorse, R, 34f, 3)), 2),
			MakePool(PatternTemplate("TutoJump", 150f, 21, new[] { wall, horse }, Across(items.StoneWallLow, 50f), Across(items.StoneWallLow, 110f), Row(items.SeaHorse, C, 58f, 4)), 2),
			MakePool(PatternTemplate("TutoJumpFree", 60f, 22, new[] { wall }, Across(items.StoneWallLow, 30f)), 2),
			MakePool(PatternTemplate("TutoCrouch", 150f, 31, new[] { arch, horse }, Across(items.StoneArchway, 50f), Across(items.StoneArchway, 110f), Row(items.SeaHorse, C, 58f, 4)), 2),
			MakePool(PatternTemplate("TutoCrouchFree", 60f, 32, new[] { arch }, Across(items.StoneArchway, 30f)), 2),
			MakePool(PatternTemplate("TutoRest", 60f, 40, new[] { horse }, Row(items.SeaHorse, C, 10f, 8)), 4),
		};
		// The starter patterns declare empty content arrays, so no element type in a sequence's
		// allowed list refers to them. They are stored in dedicated pool fields instead.
		pools.starterDoublerPatternPool = MakePool(PatternTemplate("StarterDoubler", 20f, 1, new Pattern.EPatternElementType[0], items.Doubler, At(C, 0f, 5f)), 1);
		pools.starterTorpedoPatternPool = MakePool(PatternTemplate("StarterTorpedo", 20f, 1, new Pattern.EPatternElementType[0], items.StarterSpeed, At(C, 0f, 5f)), 1);
		// This is a one-instance pool for the puzzle piece alone, kept apart from the pattern list
		// above.
		pools.tutorialFreeObjectivePatternPool = MakePool(PatternTemplate("TutorialFreePuzzlePiece", 30f, 1, new[] { objective }, items.PuzzlePiece, At(C, 0f, 15f)), 1);
		return patterns;
	}

	static Vector3 At(float x, float y, float z)
	{
		return new Vector3(x, y, z);
	}

	/// <summary>count items of one prefab in a lane from z on, step apart, as prefab, position pairs.</summary>
	static object[] Row(GameObject prefab, float x, float z, int count, float y = 0f, float step = 4f)
	{
		// The pairs are flattened as prefab, position, prefab, position, and so on. For example,
		// Row(SeaHorse, 0, 2, 6) gives z 2, 6, 10, 14, 18 and 22, which is why SeaHorsesCenter
		// places its golden one at 26, one step further.
		List<object> placements = new List<object>();
		for(int i = 0; i < count; ++i)
		{
			placements.Add(prefab);
			// y is the height. ClamJump passes 4 so its three sea horses at z 14, 18 and 22 hang
			// in the air after the clam at z 8.
			placements.Add(new Vector3(x, y, z + i * step));
		}
		return placements.ToArray();
	}

	/// <summary>One item in each of the three lanes at z.</summary>
	static object[] Across(GameObject prefab, float z)
	{
		// Three prefab, position pairs share one z, for example a wall across all lanes at z 20.
		return new object[] { prefab, At(-3f, 0f, z), prefab, At(0f, 0f, z), prefab, At(3f, 0f, z) };
	}

	/// <summary>
	/// A pattern prefab: placements are prefab (or prefab[] for a random choice), local position
	/// pairs, or object[] holding such pairs.
	/// </summary>
	static GameObject PatternTemplate(string name, float length, int level, Pattern.EPatternElementType[] content, params object[] placements)
	{
		// The pattern's length, level and content are set directly. The placements become one
		// active child placeholder per prefab, position pair.
		GameObject root = Scene.Object(name);
		Pattern pattern = root.AddComponent<Pattern>();
		Scene.Set(pattern, "_length", length);
		Scene.Set(pattern, "_level", level);
		Scene.Set(pattern, "_patternContent", content);
		List<object> flat = new List<object>();
		foreach(object placement in placements)
		{
			// A GameObject[] is also an object[] by array covariance, so it must be excluded here.
			// Without that check a random-choice array would be spliced into separate prefabs.
			if(placement is object[] && !(placement is GameObject[]))
				flat.AddRange((object[])placement);
			else
				flat.Add(placement);
		}
		// The flat list must hold an even count with a Vector3 at every odd index. Otherwise
		// flat[i + 1] is out of range or the unboxing cast throws. For example, SeaHorsesCenter
		// flattens to 14 entries, giving Placeholder0 to Placeholder6.
		for(int i = 0; i < flat.Count; i += 2)
		{
			GameObject holder = Child("Placeholder" + i / 2, root.transform, (Vector3)flat[i + 1]);
			// An array entry becomes a MultipleChoiceItemPlaceholder holding all its prefabs, as
			// in the PowerUp pattern's magnet, boost and shield. A single prefab becomes a
			// SimpleItemPlaceholder.
			if(flat[i] is GameObject[])
				Scene.Set(holder.AddComponent<MultipleChoiceItemPlaceholder>(), "_possiblePrefabs", flat[i]);
			else
				Scene.Set(holder.AddComponent<SimpleItemPlaceholder>(), "_prefab", flat[i]);
		}
		return root;
	}
	#endregion

	#region Backgrounds
	static void BuildBackgrounds(BackgroundPools pools)
	{
		List<object> backgrounds = new List<object>();
		// Each background type gets a start piece and an end piece of 30, plus two 50-long bodies
		// pooled 6 each: 12 × 50 = 600 units of body. The piece names use the enum's name, for
		// example "SANDStart".
		foreach(BackgroundPools.EBackgroundType type in new[] { BackgroundPools.EBackgroundType.SAND, BackgroundPools.EBackgroundType.CORAL_SAND, BackgroundPools.EBackgroundType.ABYSS })
		{
			// Enough pieces to fill the visible range (300 ahead, 40 behind) with one type.
			backgrounds.Add(Scene.Nested(typeof(BackgroundPools), "BackgroundPool",
				"_backgroundType", type,
				"_startTypePools", new List<Pool> { MakePool(BackgroundTemplate(type + "Start", 30f), 2) },
				"_endTypePools", new List<Pool> { MakePool(BackgroundTemplate(type + "End", 30f), 2) },
				"_pools", new List<Pool> { MakePool(BackgroundTemplate(type + "A", 50f), 6), MakePool(BackgroundTemplate(type + "B", 50f), 6) }));
		}
		// The pools hold the list of nested BackgroundPool entries, one per type.
		Scene.Set(pools, "_backgrounds", backgrounds);
	}

	static GameObject BackgroundTemplate(string name, float length)
	{
		GameObject root = Scene.Object(name);
		Background background = root.AddComponent<Background>();
		Scene.Set(background, "_length", length);
		Scene.Set(background, "_levelQualities", LevelsOfDetail(name, root.transform));
		// The rock children sit 8 to either side at mid-length, for example z 25 on a 50-long
		// piece.
		Child("RocksLeft", root.transform, new Vector3(-8f, 0f, length / 2f)).AddComponent<MeshRenderer>();
		Child("RocksRight", root.transform, new Vector3(8f, 0f, length / 2f)).AddComponent<MeshRenderer>();
		return root;
	}
	#endregion

	#region Levels
	/// <summary>Five episodes of six levels: a warm-up of sea horses, the obstacles, the boss fish, then harder obstacles (looped).</summary>
	static List<LevelData> BuildLevels(EnvironmentMood moodEpisode1, EnvironmentMood moodEpisode2)
	{
		// horseOnly serves the warm-up, easy the first episode's obstacles, hard the later ones,
		// and boss the boss-fish stretch.
		Pattern.EPatternElementType[] horseOnly = { Pattern.EPatternElementType.PICKUP_SEAHORSE };
		Pattern.EPatternElementType[] easy =
		{
			Pattern.EPatternElementType.PICKUP_SEAHORSE, Pattern.EPatternElementType.OBSTACLE_STONE_BLOCK, Pattern.EPatternElementType.OBSTACLE_STONE_WALL_LOW,
			Pattern.EPatternElementType.OBSTACLE_STONE_ARCHWAY, Pattern.EPatternElementType.OBSTACLE_URCHIN, Pattern.EPatternElementType.HELPER_CLAM,
			Pattern.EPatternElementType.POWERUP_MAGNET, Pattern.EPatternElementType.POWERUP_BOOST, Pattern.EPatternElementType.POWERUP_SHIELD,
			Pattern.EPatternElementType.PICKUP_OBJECTIVE, Pattern.EPatternElementType.PICKUP_LIFE,
		};
		// hard copies easy and adds the swordfish, so easy itself stays without it.
		List<Pattern.EPatternElementType> hard = new List<Pattern.EPatternElementType>(easy);
		hard.Add(Pattern.EPatternElementType.OBSTACLE_SWORDFISH);
		Pattern.EPatternElementType[] boss =
		{
			Pattern.EPatternElementType.PICKUP_SEAHORSE, Pattern.EPatternElementType.OBSTACLE_STONE_BLOCK,
			Pattern.EPatternElementType.OBSTACLE_URCHIN, Pattern.EPatternElementType.OBSTACLE_SWORDFISH,
		};
		List<LevelData> levels = new List<LevelData>();
		// Five episodes of six levels, as the episode table and the leaderboards have them.
		for(int i = 0; i < 30; ++i)
		{
			bool pastFirstEpisode = i >= 6;
			// Speed grows by 0.05 per level: Level1 runs at 1 and Level30 (i = 29) at 2.45. Its
			// boss stretch runs at 2.94 (×1.2) and its harder stretch at 3.43 (×1.4).
			float speed = 1f + 0.05f * i;
			// Four new Sequence assets are made per level, so the 30 levels hold 120 of them and
			// none are shared.
			Sequence warmup = SequenceAsset("Warmup", 150f, speed, 1, 1, BackgroundPools.EBackgroundType.SAND, false, 10f, 5f, 10f, horseOnly);
			// The first six levels draw only pattern level 1 with the easy types. From i = 6 on,
			// levels 1–2 and the swordfish are allowed.
			Sequence obstacles = SequenceAsset(pastFirstEpisode ? "Hard" : "Easy", 450f, speed, 1, pastFirstEpisode ? 2 : 1, BackgroundPools.EBackgroundType.CORAL_SAND, false, 10f, 5f, 15f, pastFirstEpisode ? hard.ToArray() : easy);
			// Only this sequence is flagged as the boss-fish one. It also waits 20 before its
			// first pattern, where the others wait 10.
			Sequence bossFish = SequenceAsset("BossFish", 300f, speed * 1.2f, 1, 2, BackgroundPools.EBackgroundType.ABYSS, true, 20f, 5f, 15f, boss);
			Sequence harder = SequenceAsset("Harder", 500f, speed * 1.4f, 1, 2, BackgroundPools.EBackgroundType.CORAL_SAND, false, 10f, 5f, 15f, hard.ToArray());
			// The asset names run Level1 to Level30 while the live keys run Level0 to Level29.
			// Every level passes loop index 1, at most 2 objectives, and power-ups from 12 with a
			// 20 forbidden span.
			levels.Add(Level<LevelData>("Level" + (i + 1), "Game.Levels.Level" + i, pastFirstEpisode ? moodEpisode2 : moodEpisode1, 1, 2, 12f, 20f,
				warmup, obstacles, bossFish, harder));
		}
		return levels;
	}

	/// <summary>The three lessons: each runs its lesson, a free stretch and a rest before the next one takes over.</summary>
	static void BuildTutorial(EnvironmentMood mood)
	{
		// The tutorial sequences allow every value of the element-type enum, so only their pattern
		// levels choose what they spawn.
		Pattern.EPatternElementType[] all = (Pattern.EPatternElementType[])System.Enum.GetValues(typeof(Pattern.EPatternElementType));
		// One rest sequence, on pattern level 40, is shared as the same instance by all three
		// tutorial levels.
		Sequence rest = SequenceAsset("TutoRest", 50f, 1f, 40, 40, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all);
		// Each lesson runs a 100-long sequence on its lesson level, then a 50-long free one on the
		// level after it, then the rest. None of them waits at the start or between patterns.
		Scene.Set(World, "_tutorialLeftAndRightLevel", TutoLevelAsset("TutoLeftRight", mood, InGameStageOceanRun.ETutoArrow.LEFT, InGameStageOceanRun.ETutoArrow.RIGHT,
			SequenceAsset("TutoLeftRight", 100f, 1f, 11, 11, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all),
			SequenceAsset("TutoLeftRightFree", 50f, 1f, 12, 12, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all), rest));
		Scene.Set(World, "_tutorialJumpLevel", TutoLevelAsset("TutoJump", mood, InGameStageOceanRun.ETutoArrow.UP, InGameStageOceanRun.ETutoArrow.UP,
			SequenceAsset("TutoJump", 100f, 1f, 21, 21, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all),
			SequenceAsset("TutoJumpFree", 50f, 1f, 22, 22, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all), rest));
		Scene.Set(World, "_tutorialCrouchLevel", TutoLevelAsset("TutoCrouch", mood, InGameStageOceanRun.ETutoArrow.DOWN, InGameStageOceanRun.ETutoArrow.DOWN,
			SequenceAsset("TutoCrouch", 100f, 1f, 31, 31, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all),
			SequenceAsset("TutoCrouchFree", 50f, 1f, 32, 32, BackgroundPools.EBackgroundType.SAND, false, 0f, 0f, 0f, all), rest));
	}

	static TutoLevel TutoLevelAsset(string name, EnvironmentMood mood, InGameStageOceanRun.ETutoArrow first, InGameStageOceanRun.ETutoArrow second, params Sequence[] sequences)
	{
		// Power-up start and forbidden times of 1000 keep power-ups out of these levels' normal
		// span. The three tutorial levels share the live key "Game.Levels.Tuto".
		TutoLevel level = Level<TutoLevel>(name, "Game.Levels.Tuto", mood, 0, 1, 1000f, 1000f, sequences);
		// The arrows come at distances 30 and 90, each shown over 20 units, then the good text at
		// 120 over 10.
		level._arrows = new List<TutoLevel.ArrowDisplay> { Arrow(first, 30f, 20f), Arrow(second, 90f, 20f), Arrow(InGameStageOceanRun.ETutoArrow.GOOD_TEXT, 120f, 10f) };
		return level;
	}

	static TutoLevel.ArrowDisplay Arrow(InGameStageOceanRun.ETutoArrow arrow, float distance, float displayedDistance)
	{
		TutoLevel.ArrowDisplay display = new TutoLevel.ArrowDisplay();
		display.arrow = arrow;
		display.distance = distance;
		display.displayedDistance = displayedDistance;
		return display;
	}

	/// <summary>A level asset; its objective, life and star values are the live variables under liveKey.</summary>
	static T Level<T>(string name, string liveKey, EnvironmentMood mood, int loopIndex, int maxObjectives, float powerUpStartTime, float powerUpForbiddenDuration, params Sequence[] sequences) where T : LevelData
	{
		// The level is a ScriptableObject made in memory with a name.
		T level = ScriptableObject.CreateInstance<T>();
		level.name = name;
		Scene.Set(level, "_sequenceList", sequences);
		Scene.Set(level, "_loopIndex", loopIndex);
		Scene.Set(level, "_mood", mood);
		Scene.Set(level, "_nbMaxObjective", maxObjectives);
		Scene.Set(level, "_powerUpStartTime", powerUpStartTime);
		Scene.Set(level, "_powerUpForbiddenDuration", powerUpForbiddenDuration);
		// The life forbidden duration is fixed at 120 for every level. The values below come from
		// the live variables.
		Scene.Set(level, "_lifeForbiddenDuration", 120f);
		// Each live value gets its own adapter. For example, Level5 (i = 4) reads
		// "Game.Levels.Level4.ObjectiveStart" and "Game.Levels.Level4.Gold".
		Scene.Set(level, "_objectiveStartTime", Live(new UnityLiveVariableFloat(), liveKey + ".ObjectiveStart"));
		Scene.Set(level, "_objectiveForbiddenDuration", Live(new UnityLiveVariableFloat(), liveKey + ".ObjectiveForbiddenDuration"));
		Scene.Set(level, "_lifeStartTime", Live(new UnityLiveVariableFloat(), liveKey + ".LifeStart"));
		Scene.Set(level, "_bronzeStarThreshold", Live(new UnityLiveVariableInt(), liveKey + ".Bronze"));
		Scene.Set(level, "_silverStarThreshold", Live(new UnityLiveVariableInt(), liveKey + ".Silver"));
		Scene.Set(level, "_goldStarThreshold", Live(new UnityLiveVariableInt(), liveKey + ".Gold"));
		return level;
	}

	static object Live(object adapter, string key)
	{
		// This sets the key on the given adapter and returns the same object, so it can be passed
		// inline to Scene.Set.
		Scene.Set(adapter, "_liveVariableKey", key);
		return adapter;
	}

	static Sequence SequenceAsset(string name, float minLength, float speedRatio, int minLevel, int maxLevel, BackgroundPools.EBackgroundType background, bool bossFish,
		float startInterval, float patternMinInterval, float patternMaxInterval, params Pattern.EPatternElementType[] allowed)
	{
		Sequence sequence = ScriptableObject.CreateInstance<Sequence>();
		sequence.name = name;
		// The minimum and maximum start intervals take the same value, so a sequence always waits
		// the one given startInterval.
		Scene.Set(sequence, "_startSequenceMinInterval", startInterval);
		Scene.Set(sequence, "_startSequenceMaxInterval", startInterval);
		Scene.Set(sequence, "_sequenceSpeedRatio", speedRatio);
		Scene.Set(sequence, "_sequenceMinLength", minLength);
		// The pattern gap is drawn between these two values, for example 5 to 15 in the episode
		// sequences. The tutorial passes 0 and 0.
		Scene.Set(sequence, "_patternsMinInterval", patternMinInterval);
		Scene.Set(sequence, "_patternsMaxInterval", patternMaxInterval);
		Scene.Set(sequence, "_patternMinLevel", minLevel);
		Scene.Set(sequence, "_patternMaxLevel", maxLevel);
		Scene.Set(sequence, "_allowedItemType", allowed);
		Scene.Set(sequence, "_backgroundType", background);
		// Of the sequences built in this file, only the BossFish sequence in BuildLevels passes
		// true.
		Scene.Set(sequence, "_isBossFishSequence", bossFish);
		return sequence;
	}

	static EnvironmentMood Mood(string name, Color fog, Color ambient)
	{
		EnvironmentMood mood = ScriptableObject.CreateInstance<EnvironmentMood>();
		mood.name = name;
		// The field names on EnvironmentMood are _fogColor and _ambiantColor.
		Scene.Set(mood, "_fogColor", fog);
		Scene.Set(mood, "_ambiantColor", ambient);
		return mood;
	}
	#endregion

	#region Helpers
	/// <summary>A child of a template (or of an inactive scene object), active in itself.</summary>
	static GameObject Child(string name, Transform parent, Vector3 localPosition, int layer = 0)
	{
		// Scene.Object gives the child its parent. The position and layer are then set explicitly,
		// with layer 0 unless a caller passes one, and the child is activated in itself.
		GameObject go = Scene.Object(name, parent);
		go.transform.localPosition = localPosition;
		go.layer = layer;
		go.SetActive(true);
		return go;
	}

	/// <summary>Blank level-of-detail children NAMEDetail1 to 5: the one numbered n shows from quality tier n up.</summary>
	static List<GameObject> LevelsOfDetail(string name, Transform parent)
	{
		List<GameObject> levels = new List<GameObject>();
		// This makes five active children, for example "SeaSurfaceDetail1" to "SeaSurfaceDetail5",
		// in order, so list index n − 1 is detail n.
		for(int i = 1; i <= 5; ++i)
			levels.Add(Child(name + "Detail" + i, parent, Vector3.zero));
		return levels;
	}

	static Pool MakePool(GameObject prefab, int size)
	{
		Pool pool = new Pool();
		Scene.Set(pool, "_prefab", prefab);
		// The prefab goes into the private _prefab field, and the size goes through the public
		// PoolSize property.
		pool.PoolSize = size;
		return pool;
	}

	static void AddClip(Animation animation, string name, float length, WrapMode wrapMode)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.length = length;
		clip.wrapMode = wrapMode;
		// The clip is registered under its own name, which is the string the callers later pass as
		// animation names, such as "SwordFish_Idle".
		animation.AddClip(clip, name);
	}

	static AudioClip Sound(string name, float length)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		// The clip only carries a name and a length.
		clip.length = length;
		return clip;
	}

	static Material BlankMaterial(string name)
	{
		// The material uses the shader found by the name "Diffuse" and takes the given name.
		Material material = new Material(Shader.Find("Diffuse"));
		material.name = name;
		return material;
	}
	#endregion
}
